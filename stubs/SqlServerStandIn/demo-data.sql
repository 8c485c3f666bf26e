-- Stand-in for SQL Server: demo rows, so that a new user can call the API at once.
-- The API user DEMO has the password demo-password (stored through Common.Utils.Encryption with the
-- key pair BaseODataController passes) and read, create and update rights on every resource.

INSERT INTO API_ACCESS (ID, USERNAME, PASSWORD, ENABLED) VALUES (1, 'DEMO', 'mxzGKtFVTJCg6kEJLx74jw==', 1);
INSERT INTO API_ACCESS_LIST (USERNAME_ID, RESOURCE_CODE, SET_READ, SET_CREATE, SET_UPDATE)
VALUES (1, '000', 1, 1, 1),
    (1, '001', 1, 1, 1),
    (1, '002', 1, 1, 1),
    (1, '003', 1, 1, 1),
    (1, '004', 1, 1, 1),
    (1, '005', 1, 1, 1),
    (1, '006', 1, 1, 1),
    (1, '007', 1, 1, 1),
    (1, '008', 1, 1, 1),
    (1, '009', 1, 1, 1),
    (1, '010', 1, 1, 1),
    (1, '011', 1, 1, 1),
    (1, '012', 1, 1, 1),
    (1, '013', 1, 1, 1),
    (1, '014', 1, 1, 1),
    (1, '015', 1, 1, 1),
    (1, '016', 1, 1, 1),
    (1, '017', 1, 1, 1),
    (1, '018', 1, 1, 1),
    (1, '019', 1, 1, 1),
    (1, '020', 1, 1, 1),
    (1, '021', 1, 1, 1),
    (1, '022', 1, 1, 1),
    (1, '023', 1, 1, 1),
    (1, '024', 1, 1, 1),
    (1, '025', 1, 1, 1),
    (1, '026', 1, 1, 1),
    (1, '027', 1, 1, 1),
    (1, '028', 1, 1, 1),
    (1, '029', 1, 1, 1),
    (1, '030', 1, 1, 1),
    (1, '031', 1, 1, 1),
    (1, '032', 1, 1, 1),
    (1, '033', 1, 1, 1),
    (1, '034', 1, 1, 1),
    (1, '035', 1, 1, 1),
    (1, '036', 1, 1, 1),
    (1, '037', 1, 1, 1),
    (1, '038', 1, 1, 1),
    (1, '039', 1, 1, 1),
    (1, '040', 1, 1, 1),
    (1, '041', 1, 1, 1),
    (1, '042', 1, 1, 1),
    (1, '043', 1, 1, 1),
    (1, '044', 1, 1, 1),
    (1, '045', 1, 1, 1),
    (1, '046', 1, 1, 1),
    (1, '047', 1, 1, 1),
    (1, '048', 1, 1, 1),
    (1, '049', 1, 1, 1),
    (1, '050', 1, 1, 1),
    (1, '051', 1, 1, 1),
    (1, '052', 1, 1, 1),
    (1, '053', 1, 1, 1),
    (1, '054', 1, 1, 1),
    (1, '055', 1, 1, 1),
    (1, '056', 1, 1, 1),
    (1, '057', 1, 1, 1),
    (1, '058', 1, 1, 1);
INSERT INTO API_INFO (ID, NAME, API_VERSION) VALUES (1, 'LanlazoTouchAPI', '2.12.19');
INSERT INTO DBSETTING (ID, PROGRAM_VERSION) VALUES (1, '4.2.0');
INSERT INTO SYSTEMSETTING (ID, TAXRATE) VALUES (1, 10);
INSERT INTO BRANCH (ID, IDENTIFIER, NAME, ADDRESS, SUBURB, STATE, POSTCODE, PHONE, EMAIL, DATE_ADDED, USER_ADDED)
VALUES (1, 'MAIN', 'Main Street Optometry', '1 Main Street', 'Springfield', 'NSW', '2000', '02 9000 0001', 'main@example.com', '2024-01-01 09:00:00', 'ADMIN'),
       (2, 'EAST', 'Eastside Optometry', '22 East Road', 'Eastwood', 'NSW', '2122', '02 9000 0002', 'east@example.com', '2024-01-01 09:00:00', 'ADMIN');

-- Reference lists, business details and users (issue 3)
UPDATE SYSTEMSETTING SET BUSINESS_NAME = 'Springfield Eyecare', ADDRESS = '1 Main Street', SUBURB = 'Springfield',
    STATE = 'NSW', POSTCODE = '2000', PHONE = '02 9000 0001', EMAIL = 'info@example.com', SOFTWARETYPE = 1 WHERE ID = 1;
INSERT INTO FRAMECONSTRUCTION (ID, IDENTIFIER, NAME) VALUES (300, 'FULL', 'Full rim'), (301, 'RIMLESS', 'Rimless');
INSERT INTO FRAMEMATERIAL (ID, IDENTIFIER, NAME) VALUES (300, 'METAL', 'Metal'), (301, 'ACETATE', 'Acetate');
INSERT INTO HEALTH_FUNDS (ID, IDENTIFIER, NAME, PHONE1, STATE, REBATE)
VALUES (300, 'HCF', 'Hospitals Contribution Fund', '13 13 34', 'NSW', 1), (301, 'NIB', 'nib Health Funds', '13 14 63', 'NSW', 1);
INSERT INTO CANCELLED_REASONS (ID, REASON) VALUES (300, 'Patient changed mind'), (301, 'Wrong prescription');
INSERT INTO RECALL (ID, IDENTIFIER, DESCRIPTION, NO_MONTHS) VALUES (300, 'ROUTINE', 'Routine eye test', 24), (301, 'CL', 'Contact lens check', 12);
INSERT INTO SOURCE (ID, NAME) VALUES (300, 'Walk in'), (301, 'Referral');
INSERT INTO SPECLENS_ADDON_LOOKUP (ID, SINGLE, MULTI, DESCRIPTION) VALUES (300, '520', '540', 'Tint'), (301, '522', '542', 'Anti-reflection coating');
INSERT INTO VOUCHER_TYPES (ID, VOUCHER_TYPE, AMOUNT, EXPIRY_DATE) VALUES (300, 'Gift voucher $50', 50, '2030-12-31 00:00:00');
INSERT INTO PATIENT_CATEGORIES (ID, IDENTIFIER, NAME) VALUES (300, 'VIP', 'Valued patient'), (301, 'STAFF', 'Staff member');
INSERT INTO USER_ACCESS_TEMPLATES (ID, USER_TYPE, SCREENCODE, ACCESS)
VALUES (300, 1, 'PATIENTS', 2), (301, 1, 'EXAMS', 2), (302, 1, 'STOCK', 1),
       (303, 2, 'PATIENTS', 2), (304, 2, 'EXAMS', 0), (305, 2, 'STOCK', 2),
       (306, 3, 'PATIENTS', 2), (307, 3, 'EXAMS', 1), (308, 3, 'STOCK', 2),
       (309, 4, 'PATIENTS', 0), (310, 4, 'EXAMS', 0), (311, 4, 'STOCK', 2);
INSERT INTO USERS (ID, IDENTIFIER, USERNAME, GIVEN_NAME, SURNAME, FULL_NAME, USER_TYPE, BRANCH_IDENTIFIER, INACTIVE, IS_ADMINISTRATOR, DATE_ADDED, USER_ADDED)
VALUES (300, 'OPT3', 'OPTOM', 'Olivia', 'Optom', 'Olivia Optom', 1, 'MAIN', 0, 0, '2024-01-01 09:00:00', 'ADMIN'),
       (301, 'DSP1', 'DISPENSER', 'Dan', 'Dispenser', 'Dan Dispenser', 2, 'MAIN', 0, 0, '2024-01-01 09:00:00', 'ADMIN');

-- Suppliers, supplier reps, frame brands and contact lens brands (issue 4)
INSERT INTO SUPPLIER (ID, IDENTIFIER, NAME, ADDRESS, SUBURB, STATE, POSTCODE, TELEPHONE1, ORDER_EMAIL, DATE_ADDED, USER_ADDED)
VALUES (400, 'OPTIX', 'Optix Lens Supplies', '5 Lens Lane', 'ALEXANDRIA', 'NSW', '2015', '02 9100 0400', 'orders@optix.example.com', '2024-01-01 09:00:00', 'ADMIN'),
       (401, 'FRAMECO', 'Frame Company', '9 Rim Road', 'RICHMOND', 'VIC', '3121', '03 9100 0401', 'orders@frameco.example.com', '2024-01-01 09:00:00', 'ADMIN'),
       (402, '', 'Unnamed supplier (hidden)', NULL, NULL, NULL, NULL, NULL, NULL, '2024-01-01 09:00:00', 'ADMIN');
INSERT INTO SUPPLIER_REP (ID, SUPPLIER_ID, FIRST_NAME, SURNAME, PHONE, EMAIL, RATING, DATE_ADDED, USER_ADDED)
VALUES (400, 400, 'Olivia', 'Lens', '0400 000 400', 'olivia@optix.example.com', 8, '2024-01-01 09:00:00', 'ADMIN'),
       (401, 401, 'Frank', 'Rim', '0400 000 401', 'frank@frameco.example.com', 6, '2024-01-01 09:00:00', 'ADMIN');
INSERT INTO FRAMEBRANDS (ID, IDENTIFIER, SUPPLIER_IDENTIFIER, DOWNLOAD, CATALOGUE, DATE_ADDED, USER_ADDED)
VALUES (400, 'RIMLINE', 'FRAMECO', 1, 0, '2024-01-01 09:00:00', 'ADMIN'),
       (401, 'CLASSIC', 'FRAMECO', 0, 0, '2024-01-01 09:00:00', 'ADMIN');
INSERT INTO CONTACTLENSES (ID, BARCODE, DESCRIPTION, IS_GST, SUPPLIER_IDENTIFIER, SUPPLIER_STOCK_CODE)
VALUES (400, 'CL400', 'Optix Daily 30 pack', 1, 'OPTIX', 'OX-D30'),
       (401, 'CL401', 'Optix Monthly 6 pack', 1, 'OPTIX', 'OX-M6');

-- Patients (issue 5)
INSERT INTO USERS (ID, IDENTIFIER, USERNAME, SURNAME, GIVEN_NAME, USER_TYPE) VALUES (500, 'OPT500', 'OPTOM500', 'Lens', 'Olive', 1);
INSERT INTO OCCUPATION (ID, NAME) VALUES (500, 'Optical Engineer');
INSERT INTO SOURCE (ID, NAME) VALUES (500, 'Practice Website');
INSERT INTO HEALTH_FUNDS (ID, IDENTIFIER) VALUES (500, 'HF500');
INSERT INTO INTEREST (ID, NAME) VALUES (500, 'Cycling'), (501, 'Reading');
INSERT INTO PATIENT_CATEGORIES (ID, IDENTIFIER, NAME) VALUES (500, 'SENIOR', 'Senior Citizen'), (501, 'STUDENT', 'Student');
INSERT INTO PATIENT (ID, TITLE, GIVEN, SURNAME, GENDER, BIRTHDATE, BRANCH_IDENTIFIER, USER_IDENTIFIER, RESIDENT_ADDRESS, RESIDENT_SUBURB, RESIDENT_STATE, RESIDENT_POSTCODE, MOBILE_PHONE, EMAIL, MEDICARE_NUMBER, MEDICARE_REFNO, PREF_MARKETING, INACTIVE, DATE_ADDED, USER_ADDED)
VALUES (500, 'Mrs', 'Margaret', 'Demopatient', 'F', '1950-03-14 00:00:00', 'MAIN', 'OPT500', '5 Harbour Street', 'SPRINGFIELD', 'NSW', '2000', '0400000500', 'margaret@example.com', '2123456701', 1, 'Email', 0, '2024-01-01 09:00:00', 'ADMIN');
INSERT INTO PATIENT_CATEGORIES_LINK (ID, PATIENT_ID, IDENTIFIER, DATE_ADDED, USER_ADDED) VALUES (500, 500, 'SENIOR', '2024-01-01 09:00:00', 'ADMIN');
INSERT INTO PATIENT_INTERESTS (ID, PATIENT_ID, INTEREST_NAME, DATE_ADDED, USER_ADDED) VALUES (500, 500, 'Reading', '2024-01-01 09:00:00', 'ADMIN');
INSERT INTO PATIENT_NOTE (ID, PATIENTID, BRANCH_IDENTIFIER, NOTE_DATE, DESCRIPTION, NOTE, DATE_ADDED, USER_ADDED) VALUES (500, 500, 'MAIN', '2024-01-01 00:00:00', 'Welcome', 'First visit booked by phone.', '2024-01-01 09:00:00', 'ADMIN');

-- Appointments, examinations, optometrists and recalls (issue 6)
INSERT INTO USERS (ID, IDENTIFIER, USERNAME, GIVEN_NAME, SURNAME, USER_TYPE, INACTIVE, USEAPPBOOK, DATE_ADDED, USER_ADDED)
VALUES (600, 'OPT1', 'OPT1', 'Olivia', 'Optom', 1, 0, 1, '2024-01-01 09:00:00', 'ADMIN'),
       (601, 'OPT2', 'OPT2', 'Oscar', 'Retired', 1, 1, 0, '2024-01-01 09:00:00', 'ADMIN');
INSERT INTO APPOINTMENT_TYPES (ID, IDENTIFIER) VALUES (600, 'COMP'), (601, 'CL');
INSERT INTO PATIENT (ID, GIVEN, SURNAME, BRANCH_IDENTIFIER, DATE_ADDED, USER_ADDED)
VALUES (600, 'Petra', 'Patient', 'MAIN', '2024-01-01 09:00:00', 'ADMIN');
INSERT INTO EXAMINATION (ID, PATIENT_ID, BRANCH_IDENTIFIER, USER_IDENTIFIER, EXAM_DATE, EXAM_TIME, EXAM_DESCRIPTION, FINALISED, DATE_ADDED, USER_ADDED)
VALUES (600, 600, 'MAIN', 'OPT1', '2024-02-01 00:00:00', '10:00 AM', 'Comprehensive Examination', 0, '2024-02-01 10:00:00', 'ADMIN');
INSERT INTO RECALL (ID, IDENTIFIER, DESCRIPTION) VALUES (600, 'EYE2', 'Two-yearly eye examination');
INSERT INTO PATIENT_RECALLS (ID, PATIENTID, BRANCH_IDENTIFIER, RECALLIDENT, RECALL_TYPE, NOMONTHS, DATE_DUE, DATE_ADDED, USER_ADDED)
VALUES (600, 600, 'MAIN', 'EYE2', 'Initial', 24, '2024-06-01 00:00:00', '2024-01-01 09:00:00', 'ADMIN'),
       (601, 600, 'MAIN', 'EYE2', 'Subsequent', 24, NULL, '2024-01-01 09:00:00', 'ADMIN');

-- Patient invoices and receipts (issue 7)
INSERT INTO INSTITUTION (ID, IDENTIFIER) VALUES (700, 'HEALTHFUND7');
INSERT INTO USERS (ID, IDENTIFIER, USERNAME, GIVEN_NAME, SURNAME, USER_TYPE) VALUES (700, 'OPT7', 'OPTOM7', 'Olivia', 'Sevens', 1);
INSERT INTO PATIENT (ID, GIVEN, SURNAME, BRANCH_IDENTIFIER) VALUES (700, 'Ivy', 'Invoice', 'MAIN');
INSERT INTO INVOICE (ID, PATIENTID, SALE_DATE, TOTAL, EXPORTED) VALUES (700, 700, '2024-03-01 10:00:00', 250, 0);
INSERT INTO INVOICE_ITEMS (ID, INVOICEID, CHARGETO, STOCK_TYPE, IS_GST, REBATE, REBATE_PAID, EXPORTED)
VALUES (700, 700, 'HEALTHFUND7', 1, 0, 60, NULL, 0),
       (701, 700, 'HEALTHFUND7', 2, 1, 100, 20, 0);
INSERT INTO INVOICE_REBATE_PAYMENTS (ID, INVOICE_ID, INVOICE_ITEM_ID, PATIENT_ID) VALUES (700, 700, 700, 700), (701, 700, 701, 700);
INSERT INTO RECEIPT (ID, PATIENT_ID, BRANCH_IDENTIFIER, RECEIPT_DATE, PAYABLE, PAID, CHANGE, GST_TOTAL, TYPE, DATE_ADDED, USER_ADDED)
VALUES (700, 700, 'MAIN', '2024-03-01 10:05:00', 190, 190, 0, 0, 1, '2024-03-01 10:05:00', 'ADMIN');

-- Stock items and the barcode queue (issue 8)

-- Inventory arrivals, returns and purchase orders (issue 9)

-- Contact lens and spectacle lens orders and prescriptions (issue 10)
