namespace pelvatra.Core.Services.Database.Data
{
    public enum ClientType
    {
        NonCommercial,
        Individual,
        Shop,
        ShopPartner
    }
}
