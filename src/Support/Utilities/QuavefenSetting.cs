namespace Quavefen.Support.Utilities
{
    public static class QuavefenSetting
    {
        /// <summary>
        /// The app's id at the service, sent as appid and as the product of a suggestion. Assigned by
        /// the service; a placeholder here, like QuavefenConstants.AppKey.
        /// </summary>
        public const string WP_Product_Id = "YOUR_WP_PRODUCT_ID";
    }
}
