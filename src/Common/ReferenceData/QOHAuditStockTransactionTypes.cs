/*
 * Only one code is named: manual stock changes are stored as 16.
 */
namespace Common.ReferenceData
{
    /// <summary>The QOH_AUDIT.TYPE values.</summary>
    public enum QOHAuditStockTransactionTypes
    {
        Manual = 16
    }
}
