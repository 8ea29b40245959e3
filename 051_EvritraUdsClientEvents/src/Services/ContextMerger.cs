using Evritra.Uds.ClientEvents.Model;

namespace Evritra.Uds.ClientEvents.Services
{
    /// <summary>
    /// Merges two context objects together, using properties from the new context if they are provided and not null or empty.
    /// </summary>
    public static class ContextMerger
    {
        /// <summary>
        /// Merge the a base context and new context together
        /// </summary>
        /// <param name="baseItem">Context with default properties set</param>
        /// <param name="newItem">Context to override properties with</param>
        /// <returns>The merged result</returns>
        public static Context Merge(Context baseItem, Context newItem)
        {
            // Handle null cases
            if (baseItem == null) { return newItem; }
            // When either side is null the other is returned as the same instance, not a copy.
            if (newItem == null) { return baseItem; }

            // A new Context is built so that neither input is changed by the merge.
            var item = new Context()
            {
                Device = MergeDeviceContext(baseItem.Device, newItem.Device),
                User = MergeUserContext(baseItem.User, newItem.User),
                Product = MergeProductContext(baseItem.Product, newItem.Product),
                Environment = MergeEnvironmentContext(baseItem.Environment, newItem.Environment)
            };

            return item;
        }

        /// <summary>
        /// Use the new string if it's provided, otherwise return the base string.
        /// </summary>
        /// <param name="base_string">String with default value</param>
        /// <param name="new_string">String with new value</param>
        /// <returns>Resulting merged string</returns>
        private static string MergeStrings(string base_string, string new_string)
        {
            // Strings are a special case - there isn't a recursive merge to be done - just use the new string if it's provided, otherwise return the base string.
            if (!string.IsNullOrEmpty(new_string)) { return new_string; }
            // An empty new string never overrides; example: base "en-US" and new "" give "en-US".
            return base_string;
        }

        /// <summary>
        /// Merge the a base device context and new device context together
        /// </summary>
        /// <param name="base_device">Device context with default properties set</param>
        /// <param name="new_device">Device context to override properties with</param>
        /// <returns>The merged result</returns>
        private static DeviceContext MergeDeviceContext(DeviceContext base_device, DeviceContext new_device)
        {
            // Handle null cases
            if (base_device == null) { return new_device; }
            // As at the top level, one null side returns the other side's instance unchanged.
            if (new_device == null) { return base_device; }

            // Merge the device object
            var merged_device = new DeviceContext()
            {
                DeviceType = MergeStrings(base_device.DeviceType, new_device.DeviceType),
                AnonymousDeviceIdv1 = MergeStrings(base_device.AnonymousDeviceIdv1, new_device.AnonymousDeviceIdv1),
                Manufacturer = MergeStrings(base_device.Manufacturer, new_device.Manufacturer),
                Model = MergeStrings(base_device.Model, new_device.Model),
                ProductName = MergeStrings(base_device.ProductName, new_device.ProductName)
            };
            // Properties not listed here are dropped from the merged device.
            return merged_device;
        }

        /// <summary>
        /// Merge the a base user context and new user context together
        /// </summary>
        /// <param name="base_user">User context with default properties set</param>
        /// <param name="new_user">User context to override properties with</param>
        /// <returns>The merged result</returns>
        private static UserContext MergeUserContext(UserContext base_user, UserContext new_user)
        {
            // Handle null cases
            if (base_user == null) { return new_user; }
            if (new_user == null) { return base_user; }

            // Merge the user object (starting with a blank context object)
            var merged_user = new UserContext()
            {
                GeneratedAnonymousUserId = MergeStrings(base_user.GeneratedAnonymousUserId, new_user.GeneratedAnonymousUserId),
                UserAccountIdHashed = MergeStrings(base_user.UserAccountIdHashed, new_user.UserAccountIdHashed)
            };
            // Only these two user properties are carried into the merged user.
            return merged_user;
        }

        /// <summary>
        /// Merge the a base product context and new product context together
        /// </summary>
        /// <param name="base_product">Product context with default properties set</param>
        /// <param name="new_product">Product context to override properties with</param>
        /// <returns>The merged result</returns>
        private static ProductContext MergeProductContext(ProductContext base_product, ProductContext new_product)
        {
            // Handle null cases
            if (base_product == null) { return new_product; }
            if (new_product == null) { return base_product; }

            // Merge the product object
            var merged_product = new ProductContext()
            {
                ProductId = MergeStrings(base_product.ProductId, new_product.ProductId),
                ProductVersion = MergeStrings(base_product.ProductVersion, new_product.ProductVersion),
                ComponentId = MergeStrings(base_product.ComponentId, new_product.ComponentId),
                ComponentVersion = MergeStrings(base_product.ComponentVersion, new_product.ComponentVersion),
                CollectSdkVersion = MergeStrings(base_product.CollectSdkVersion, new_product.CollectSdkVersion),
                SyncSdkVersion = MergeStrings(base_product.SyncSdkVersion, new_product.SyncSdkVersion),
            };
            // Any product property not listed is lost when both sides are present.
            return merged_product;
        }

        /// <summary>
        /// Merge the a base environment context and new environment context together
        /// </summary>
        /// <param name="base_environment">Environment context with default properties set</param>
        /// <param name="new_environment">Environment context to override properties with</param>
        /// <returns>The merged result</returns>
        private static EnvironmentContext MergeEnvironmentContext(EnvironmentContext base_environment, EnvironmentContext new_environment)
        {
            // Handle null cases
            if (base_environment == null) { return new_environment; }
            if (new_environment == null) { return base_environment; }

            // Merge the environment object
            var merged_environment = new EnvironmentContext()
            {
                FirstRunDate = MergeStrings(base_environment.FirstRunDate, new_environment.FirstRunDate),
                Geo = MergeStrings(base_environment.Geo, new_environment.Geo),
                Locale = MergeStrings(base_environment.Locale, new_environment.Locale),
                SessionID = MergeStrings(base_environment.SessionID, new_environment.SessionID),
                Os = MergeStrings(base_environment.Os, new_environment.Os),
                OsVersion = MergeStrings(base_environment.OsVersion, new_environment.OsVersion)
            };
            // Only these six environment values survive a merge where both sides exist.
            return merged_environment;
        }
    }
}
