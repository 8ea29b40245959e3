/*
 * Records which articles have been toasted as value names in a ToastedArticles subkey, below the
 * CompendiumArticleNotification key that this agent returns as its own container. GetRegistry
 * opens that subkey, so until it has run, writes are dropped and reads come back empty.
 * GetInstance hands out one shared instance.
 */
using Evritra.Modern.Utilities.Services.Wrappers.Settings;
using System.Collections.Generic;

namespace UsageReminder
{
    class CompendiumNotificationRegistryAgent : RegistryAgentBase
    {
        /// <summary>
        /// Assigned only inside GetRegistry and null before that.
        /// </summary>
        private IContainer _toastedArticlesContainer;
        private static CompendiumNotificationRegistryAgent _instance;

        /// <summary>
        /// Creates the instance on the first call and returns that same object afterwards.
        /// </summary>
        public static CompendiumNotificationRegistryAgent GetInstance()
        {
            return _instance ?? (_instance = new CompendiumNotificationRegistryAgent());
        }

        protected override string[] GetPathSections()
        {
            return new[]
            {
                Constants.AddinRegistryRoot,
                Constants.TalviRio,
                Constants.UsageReminder,
                Constants.CompendiumArticleNotification,
                Constants.ToastedArticles
            };
        }

        protected override string[] GetLegacyPathSections()
        {
            return new[]
            {
                Constants.RegistryRoot,
                Constants.EvritraCompanionAppPlugin,
                Constants.UsageReminder,
                Constants.CompendiumArticleNotification,
                Constants.ToastedArticles
            };
        }

        /// <summary>
        /// Opens two containers: the ToastedArticles subkey, built from GetPathSections with
        /// CopyFromLegacy, is kept in the field, while the parent CompendiumArticleNotification
        /// key, built inline with null instead, is returned.
        /// </summary>
        protected override IContainer GetRegistry()
        {
            var keys = GetPathSections();

            _toastedArticlesContainer = GetRegistry(CopyFromLegacy, keys);

            return GetRegistry(null, new[]
            {
                Constants.AddinRegistryRoot,
                Constants.TalviRio,
                Constants.UsageReminder,
                Constants.CompendiumArticleNotification
            });
        }

        /// <summary>
        /// Stores the count as a decimal string under a value named by the article id, so article
        /// "abc" with count 2 gets value "2"; calling again for the same id overwrites it.
        /// </summary>
        internal void SetToastedArticle(string articleId, int count)
        {
            if (_toastedArticlesContainer != null)
                _toastedArticlesContainer.SetValue(articleId, count.ToString());
        }

        /// <summary>
        /// Returns only the value names, i.e. the article ids, and ignores the stored counts.
        /// </summary>
        internal List<string> GetToastedArticles()
        {
            var articles = new List<string>();

            if (_toastedArticlesContainer != null)
            {
                foreach (var article in _toastedArticlesContainer.GetValues(false))
                {
                    articles.Add(article.GetName());
                }
            }

            return articles;
        }
    }
}
