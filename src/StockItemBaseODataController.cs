/*
 * Resolves a stock item by id and type from several per-type tables, checks a barcode against all
 * of those tables, records stock transaction rows and rounds item values, all through the
 * inherited db context. GetStockItem picks one table from the type id, finds the item row, then
 * finds that item's branch row for the given branch, and copies both into one StockItem shape.
 * BarcodeIsInvalid runs one query per stock table, in a fixed order, passing each result to the
 * base-class helpers. AddStockTransactions only queues new rows on the context; nothing in this
 * file saves them.
 */
using Common;
using Common.ReferenceData;
using Common.Utils;
using SolneLia.Models;
using System;
using System.Collections.Generic;
using System.Linq;


namespace SolneLia.Controllers
{
  /// <summary>
  /// Base for stock OData controllers; every member here works on the inherited db context.
  /// </summary>
  public class StockItemBaseODataController : BaseODataController
  {
    /// <summary>
    /// Maps stockTypeId onto the StockType enum values; an id matching no case returns null. Each
    /// case runs the same two lookups: the item by id, then its branch row by branchIdentifier. A
    /// null supplierIdentifier turns off the supplier filter; a non-null one must match the item's
    /// SUPPLIER_IDENTIFIER exactly.
    /// </summary>
    public StockItem GetStockItem(long stockItemId, int stockTypeId, string supplierIdentifier, string branchIdentifier )
    {
      // Stays null when the type is unknown, no row has the id, or the supplier does not match.
      StockItem item = null;

      switch (stockTypeId)
      {
        case (int)StockType.SpectacleFrame:
          // The `supplierIdentifier == null ||` term lets one query serve both filtered and
          // unfiltered lookups; FirstOrDefault yields null when nothing matches.
          SPECFRAME specframe = db.SPECFRAMEs.Where(u => u.ID.Equals(stockItemId) && (supplierIdentifier == null || u.SUPPLIER_IDENTIFIER.Equals(supplierIdentifier))).FirstOrDefault();
          if (specframe != null)
          {
            // Walks the item's branch collection and takes the first row for the branch; bItem is
            // null if the item has no row there.
            SPECFRAME_BRANCH bItem = specframe.SPECFRAME_BRANCH.Where(b => b.BRANCH_IDENTIFIER.Equals(branchIdentifier)).FirstOrDefault();
            // Without a branch row the item is still returned, with ItemBranch null, both prices 0
            // and IsDisplay false. For example, frame 5 with no row for branch "B1" gives
            // ListPriceEx 0 and SellPriceInc 0. A null IS_GST counts as taxable.
            item = new StockItem()
            {
              Barcode = specframe.BARCODE,
              Description = specframe.DESCRIPTION,
              ItemBranch = bItem,
              ListPriceEx = bItem?.COSTEX ?? 0.0M,
              SellPriceInc = bItem?.SELLINC ?? 0.0M,
              StockId = specframe.ID,
              StockType = StockType.SpectacleFrame,
              SupplierStockCode = specframe.SUPPLIER_STOCK_CODE,
              IsTaxable = (specframe.IS_GST ?? true),
              IsDisplay = bItem?.DISPLAY ?? false
            };
          }
          break;
        // Same mapping as the frame case, including IsDisplay, but against the sunglass tables.
        case (int)StockType.Sunglass:
          SUNGLASS sunglass = db.SUNGLASSes.Where(u => u.ID.Equals(stockItemId) && (supplierIdentifier == null || u.SUPPLIER_IDENTIFIER.Equals(supplierIdentifier))).FirstOrDefault();
          if (sunglass != null)
          {
            SUNGLASS_BRANCH bItem = sunglass.SUNGLASS_BRANCH.Where(b => b.BRANCH_IDENTIFIER.Equals(branchIdentifier)).FirstOrDefault();
            item = new StockItem()
            {
              Barcode = sunglass.BARCODE,
              Description = sunglass.DESCRIPTION,
              ItemBranch = bItem,
              ListPriceEx = bItem?.COSTEX ?? 0.0M,
              SellPriceInc = bItem?.SELLINC ?? 0.0M,
              StockId = sunglass.ID,
              StockType = StockType.Sunglass,
              SupplierStockCode = sunglass.SUPPLIER_STOCK_CODE,
              IsTaxable = (sunglass.IS_GST ?? true),
              IsDisplay = bItem?.DISPLAY ?? false
            };
          }
          break;
        // This case and the ones after it never set IsDisplay, so that property keeps whatever
        // StockItem starts with.
        case (int)StockType.SpectacleLens:
          SPECLENS speclens = db.SPECLENSES.Where(u => u.ID.Equals(stockItemId) && (supplierIdentifier == null || u.SUPPLIER_IDENTIFIER.Equals(supplierIdentifier))).FirstOrDefault();
          if (speclens != null)
          {
            SPECLENSES_BRANCH bItem = speclens.SPECLENSES_BRANCH.Where(b => b.BRANCH_IDENTIFIER.Equals(branchIdentifier)).FirstOrDefault();
            item = new StockItem()
            {
              Barcode = speclens.BARCODE,
              Description = speclens.DESCRIPTION,
              ItemBranch = bItem,
              ListPriceEx = bItem?.COSTEX ?? 0.0M,
              SellPriceInc = bItem?.SELLINC ?? 0.0M,
              StockId = speclens.ID,
              StockType = StockType.SpectacleLens,
              SupplierStockCode = speclens.SUPPLIER_STOCK_CODE,
              IsTaxable = (speclens.IS_GST ?? true)
            };
          }
          break;
        // Add-ons use their own table and branch table but map the same fields as lenses.
        case (int)StockType.SpectacleLensAddon:
          SPECTACLELENS_ADDON addon = db.SPECTACLELENS_ADDON.Where(u => u.ID.Equals(stockItemId) && (supplierIdentifier == null || u.SUPPLIER_IDENTIFIER.Equals(supplierIdentifier))).FirstOrDefault();
          if (addon != null)
          {
            SPECTACLELENS_ADDON_BRANCH bItem = addon.SPECTACLELENS_ADDON_BRANCH.Where(b => b.BRANCH_IDENTIFIER.Equals(branchIdentifier)).FirstOrDefault();
            item = new StockItem()
            {
              Barcode = addon.BARCODE,
              Description = addon.DESCRIPTION,
              ItemBranch = bItem,
              ListPriceEx = bItem?.COSTEX ?? 0.0M,
              SellPriceInc = bItem?.SELLINC ?? 0.0M,
              StockId = addon.ID,
              StockType = StockType.SpectacleLensAddon,
              SupplierStockCode = addon.SUPPLIER_STOCK_CODE,
              IsTaxable = (addon.IS_GST ?? true)
            };
          }
          break;
        case (int)StockType.SpectacleLensTint:
          SPECTACLELENS_TINT speclensTint = db.SPECTACLELENS_TINT.Where(u => u.ID.Equals(stockItemId) && (supplierIdentifier == null || u.SUPPLIER_IDENTIFIER.Equals(supplierIdentifier))).FirstOrDefault();
          if (speclensTint != null)
          {
            SPECTACLELENS_TINT_BRANCH bItem = speclensTint.SPECTACLELENS_TINT_BRANCH.Where(b => b.BRANCH_IDENTIFIER.Equals(branchIdentifier)).FirstOrDefault();
            item = new StockItem()
            {
              Barcode = speclensTint.BARCODE,
              Description = speclensTint.DESCRIPTION,
              ItemBranch = bItem,
              ListPriceEx = bItem?.COSTEX ?? 0.0M,
              SellPriceInc = bItem?.SELLINC ?? 0.0M,
              StockId = speclensTint.ID,
              StockType = StockType.SpectacleLensTint,
              SupplierStockCode = speclensTint.SUPPLIER_STOCK_CODE,
              IsTaxable = (speclensTint.IS_GST ?? true)
            };
          }
          break;
        // Contact lenses map the same fields as lenses, from the contact lens tables.
        case (int)StockType.ContactLens:
          CONTACTLENS contactlens = db.CONTACTLENSES.Where(u => u.ID.Equals(stockItemId) && (supplierIdentifier == null || u.SUPPLIER_IDENTIFIER.Equals(supplierIdentifier))).FirstOrDefault();
          if (contactlens != null)
          {
            CONTACTLENSES_BRANCH bItem = contactlens.CONTACTLENSES_BRANCH.Where(b => b.BRANCH_IDENTIFIER.Equals(branchIdentifier)).FirstOrDefault();
            item = new StockItem()
            {
              Barcode = contactlens.BARCODE,
              Description = contactlens.DESCRIPTION,
              ItemBranch = bItem,
              ListPriceEx = bItem?.COSTEX ?? 0.0M,
              SellPriceInc = bItem?.SELLINC ?? 0.0M,
              StockId = contactlens.ID,
              StockType = StockType.ContactLens,
              SupplierStockCode = contactlens.SUPPLIER_STOCK_CODE,
              IsTaxable = (contactlens.IS_GST ?? true)
            };
          }
          break;
        case (int)StockType.Solution:
          SOLUTION solution = db.SOLUTIONS.Where(u => u.ID.Equals(stockItemId) && (supplierIdentifier == null || u.SUPPLIER_IDENTIFIER.Equals(supplierIdentifier))).FirstOrDefault();
          if (solution != null)
          {
            SOLUTIONS_BRANCH bItem = solution.SOLUTIONS_BRANCH.Where(b => b.BRANCH_IDENTIFIER.Equals(branchIdentifier)).FirstOrDefault();
            item = new StockItem()
            {
              Barcode = solution.BARCODE,
              Description = solution.DESCRIPTION,
              ItemBranch = bItem,
              ListPriceEx = bItem?.COSTEX ?? 0.0M,
              SellPriceInc = bItem?.SELLINC ?? 0.0M,
              StockId = solution.ID,
              StockType = StockType.Solution,
              SupplierStockCode = solution.SUPPLIER_STOCK_CODE,
              IsTaxable = (solution.IS_GST ?? true)
            };
          }
          break;
        case (int)StockType.ContactLensTint:
          CONTACTLENS_TINT contactlensTint = db.CONTACTLENS_TINT.Where(u => u.ID.Equals(stockItemId) && (supplierIdentifier == null || u.SUPPLIER_IDENTIFIER.Equals(supplierIdentifier))).FirstOrDefault();
          if (contactlensTint != null)
          {
            CONTACTLENS_TINT_BRANCH bItem = contactlensTint.CONTACTLENS_TINT_BRANCH.Where(b => b.BRANCH_IDENTIFIER.Equals(branchIdentifier)).FirstOrDefault();
            item = new StockItem()
            {
              Barcode = contactlensTint.BARCODE,
              Description = contactlensTint.DESCRIPTION,
              ItemBranch = bItem,
              ListPriceEx = bItem?.COSTEX ?? 0.0M,
              SellPriceInc = bItem?.SELLINC ?? 0.0M,
              StockId = contactlensTint.ID,
              StockType = StockType.ContactLensTint,
              SupplierStockCode = contactlensTint.SUPPLIER_STOCK_CODE,
              IsTaxable = (contactlensTint.IS_GST ?? true)
            };
          }
          break;
        // The Other type reads from the ITEMS table and its ITEMS_BRANCH rows.
        case (int)StockType.Other:
          ITEM otherItem = db.ITEMS.Where(u => u.ID.Equals(stockItemId) && (supplierIdentifier == null || u.SUPPLIER_IDENTIFIER.Equals(supplierIdentifier))).FirstOrDefault();
          if (otherItem != null)
          {
            ITEMS_BRANCH bItem = otherItem.ITEMS_BRANCH.Where(b => b.BRANCH_IDENTIFIER.Equals(branchIdentifier)).FirstOrDefault();
            item = new StockItem()
            {
              Barcode = otherItem.BARCODE,
              Description = otherItem.DESCRIPTION,
              ItemBranch = bItem,
              ListPriceEx = bItem?.COSTEX ?? 0.0M,
              SellPriceInc = bItem?.SELLINC ?? 0.0M,
              StockId = otherItem.ID,
              StockType = StockType.Other,
              SupplierStockCode = otherItem.SUPPLIER_STOCK_CODE,
              IsTaxable = (otherItem.IS_GST ?? true)
            };
          }
          break;
      }
      // A null result can mean an unknown type, an unknown id or a supplier mismatch; callers
      // cannot tell these apart from the value alone.
      return item;
    }

    /// <summary>
    /// Returns false only when the ValueIsMissing call and every ValueExists call return false.
    /// Because `&amp;&amp;` short-circuits, the first true result stops the chain. The later tables
    /// are then not queried and their helpers are not called. For example, if the barcode is found
    /// among SPECFRAMES, the remaining eight tables are not queried. Each Any() query that is
    /// reached runs before its helper, which receives only its bool result and the table label.
    /// </summary>
    internal bool BarcodeIsInvalid(string barcode, IEnumerable<string> changedPropertyNames)
    {
      // If the barcode is present and not already used by any stock item, return false.
      if (! (ValueIsMissing("BARCODE", barcode, changedPropertyNames)) && 
          ! (ValueExists( "BARCODE", "SPECFRAMES", db.SPECFRAMEs.Any(u => u.BARCODE.Equals(barcode)), changedPropertyNames)) &&
          ! (ValueExists( "BARCODE", "SUNGLASSES", db.SUNGLASSes.Any(u => u.BARCODE.Equals(barcode)), changedPropertyNames)) &&
          ! (ValueExists( "BARCODE", "SPECLENSES", db.SPECLENSES.Any(u => u.BARCODE.Equals(barcode)), changedPropertyNames)) &&
          ! (ValueExists( "BARCODE", "SPECTACLELENS_ADDONS", db.SPECTACLELENS_ADDON.Any(u => u.BARCODE.Equals(barcode)), changedPropertyNames)) &&
          ! (ValueExists( "BARCODE", "SPECTACLELENS_TINTS", db.SPECTACLELENS_TINT.Any(u => u.BARCODE.Equals(barcode)), changedPropertyNames)) &&
          ! (ValueExists( "BARCODE", "CONTACTLENSES", db.CONTACTLENSES.Any(u => u.BARCODE.Equals(barcode)), changedPropertyNames)) &&
          ! (ValueExists( "BARCODE", "CONTACTLENS_TINT", db.CONTACTLENS_TINT.Any(u => u.BARCODE.Equals(barcode)), changedPropertyNames)) &&
          ! (ValueExists( "BARCODE", "SOLUTIONS", db.SOLUTIONS.Any(u => u.BARCODE.Equals(barcode)), changedPropertyNames)) &&
          ! (ValueExists( "BARCODE", "OTHER_ITEMS", db.ITEMS.Any(u => u.BARCODE.Equals(barcode)), changedPropertyNames))
          )
      {
        // Reached only when every term in the chain was false.
        return (false);
      }
      // Any single true term, whether missing or already in use, makes the barcode invalid.
      return (true);
    }

    /// <summary>
    /// Writes one STOCK_TRANSACTIONS row per entry in each transaction's Changes, not one row per
    /// transaction. A transaction with two changes gives two rows. They share the user, type,
    /// location, stock id and barcode, but each carries its own branch, description and QOH. A null
    /// or empty list does nothing.
    /// </summary>
    internal void AddStockTransactions(List<StockItemTransaction> transactions)
    {
      // The Any() check only skips the loop; an empty list would already add nothing.
      if ((transactions != null) && (transactions.Any()))
      {
        foreach (StockItemTransaction tr in transactions)
        {
          STOCK_TRANSACTIONS stockTransaction = null;
          // A transaction whose Changes is empty adds no rows at all.
          foreach (TransactionDescription td in tr.Changes)
          {
            // DATE_ADDED is a formatted string taken from the local clock as each row is built, so
            // rows in one call can differ by milliseconds. A null Location falls back to "API".
            stockTransaction = new STOCK_TRANSACTIONS()
            {
              DATE_ADDED = Common.Utils.Formats.FormatDate(DateTime.Now, Common.Utils.Formats.DateWithMilliseconds),
              USER_ADDED = tr.UserAdded,
              BRANCH_IDENTIFIER = td.BranchIdentifier,
              DESCRIPTION = td.Description,
              TYPE = tr.TransactionType,
              LOCATION = tr.Location ?? "API",
              LOCATION_ID = tr.LocationId,
              STOCK_TYPE = (int)tr.StockType,
              STOCKID = tr.StockId,
              ITEM_CODE = tr.Barcode,
              CURRENT_QOH = td.QOH
            };
            if (stockTransaction != null)
            {
              // Only adds the row to the context; no save happens in this method.
              db.STOCK_TRANSACTIONS.Add(stockTransaction);
            }
          }
        }
      }
    }

    /// <summary>
    /// The second call works on a value that already has at most two decimal places, so the
    /// returned value keeps the two-place rounding. For example, 1.23456 becomes 1.23 after the
    /// first call and stays 1.23 after the second.
    /// </summary>
    internal static decimal FormatItemValue(decimal value)
    {
      // A decimal value is first rounded to 2 decimal places before being
      // rounded to 4 decimal places.
      decimal val2 = Formats.FormatDecimal(value, 2);
      return Formats.FormatDecimal(val2, 4);
    }

  }
}
