/*
 * Hands out file-open, file-save and browse forms through one process-wide FormCache. GetForm
 * returns the cached form for the type when the cache still allows reuse, and otherwise builds a
 * new one and caches it. The cache is created in the static constructor, which also arranges for
 * it to be disposed when the process exits.
 */
using System;
using weldaVo.IWInterfaces;

namespace iwForms
{
    public static class FormFactory
    {
        private static FormCache cache;

        static FormFactory()
        {
            cache = new FormCache();
            try
            {
                // Subscription failures are ignored; in that case the cache is not disposed at
                // exit.
                AppDomain.CurrentDomain.ProcessExit += Cache_Unload;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Throws ArgumentException for any type other than the three supported ones before the
        /// cache is consulted, since the cache's counter also throws on other types.
        /// </summary>
        public static IWForm GetForm(IWEnumFormType formType, string baseUrl, object token, IWFormServerList list = null)
        {
            if (IsFormTypeSupported(formType))
            {
                if (cache != null && cache.Contains(formType))
                {
                    return cache.GetItem(formType, baseUrl, token, list);
                }

                return GetNewInstance(formType, baseUrl, token, list);
            }
            throw new ArgumentException("Form type not supported", nameof(formType));
        }

        private static bool IsFormTypeSupported(IWEnumFormType type)
        {
            return
                type == IWEnumFormType.FileOpen ||
                type == IWEnumFormType.FileSave ||
                type == IWEnumFormType.Browse;
        }

        /// <summary>
        /// A new form is added to the cache right away, so the next request for this type can reuse
        /// it.
        /// </summary>
        private static IWForm GetNewInstance(IWEnumFormType type, string baseUrl, object token, IWFormServerList list)
        {
            IWForm form = null;
            switch (type)
            {
                case IWEnumFormType.FileOpen:
                    form = new iwFileOpenForm(baseUrl, token, list);
                    break;
                case IWEnumFormType.FileSave:
                    form = new iwFileSaveForm(baseUrl, token, list);
                    break;
                case IWEnumFormType.Browse:
                    form = new iwBrowseForm(baseUrl, token, list);
                    break;
            }

            if (form != null)
            {
                cache.Add(type, form);
            }

            return form;
        }

        private static void Cache_Unload(object sender, EventArgs e)
        {
            try
            {
                cache?.Dispose();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Disposes all cached forms, so later GetForm calls build new ones; errors are ignored.
        /// </summary>
        public static void ClearCache()
        {
            try
            {
                cache?.Clear();
            }
            catch
            {
            }
        }
    }
}
