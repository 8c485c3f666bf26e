namespace SolneLia.Models
{
    /// <summary>One entry of SpectacleLensOrderModel.ADDONS: the spectacle lens add-on to attach to the order.</summary>
    public class SpectacleLensOrderAddonModel
    {
        public long SPECLENS_ADDON_ID { get; set; }
    }
}
