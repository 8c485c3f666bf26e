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

-- Suppliers, supplier reps, frame brands and contact lens brands (issue 4)

-- Patients (issue 5)

-- Appointments, examinations, optometrists and recalls (issue 6)

-- Patient invoices and receipts (issue 7)

-- Stock items and the barcode queue (issue 8)
INSERT INTO ITEMCATEGORY (ID, IDENTIFIER) VALUES (800, 'FRAMES'), (801, 'LENSES'), (802, 'SUNDRIES');
INSERT INTO SUPPLIER (ID, IDENTIFIER, NAME) VALUES (800, 'STOCKSUP', 'Stock Supplies Pty Ltd');
INSERT INTO FRAMEBRANDS (ID, IDENTIFIER, SUPPLIER_IDENTIFIER) VALUES (800, 'ACME', 'STOCKSUP');
INSERT INTO FRAMEMATERIAL (ID, IDENTIFIER) VALUES (800, 'METAL');
INSERT INTO FRAMECONSTRUCTION (ID, IDENTIFIER) VALUES (800, 'FULLRIM');
INSERT INTO SPECLENS_ADDON_LOOKUP (ID, MULTI, SINGLE) VALUES (800, 'M800', 'S800'), (801, 'M801', 'S801');

-- Inventory arrivals, returns and purchase orders (issue 9)

-- Contact lens and spectacle lens orders and prescriptions (issue 10)
INSERT INTO CANCELLED_REASONS (ID, REASON) VALUES (1000, 'Patient cancelled'), (1001, 'Supplier cannot supply');
