/*
 * Keeps at most one live form per form type so dialogs can be reused, and counts how often each
 * cached form has been handed out. Contains is the gate: it disposes and drops a cached form once
 * it has been served more than nine times or says it cannot be reused, and only then reports
 * whether an entry exists. GetItem bumps the counter and rebinds the cached form to the new base
 * URL, token and server list. Add stores a freshly built form without touching the counter. Only
 * FileOpen, FileSave and Browse are counted; any other type throws.
 */
using System;
using System.Collections.Generic;
using weldaVo.IWInterfaces;

namespace iwForms
{
    /// <summary>
    /// Per-type counters; the three form types are the only valid keys, and every method throws
    /// InvalidOperationException for any other value.
    /// </summary>
    public class FormCacheCounter
    {
        private int FileOpenFormCount;
        private int FileSaveFormCount;
        private int BrowseFormCount;

        public void Increment(IWEnumFormType formType)
        {
            switch (formType)
            {
                case IWEnumFormType.FileOpen:
                    FileOpenFormCount++;
                    break;
                case IWEnumFormType.FileSave:
                    FileSaveFormCount++;
                    break;
                case IWEnumFormType.Browse:
                    BrowseFormCount++;
                    break;
                default:
                    throw new InvalidOperationException();
            }
        }

        public int Get(IWEnumFormType formType)
        {
            switch (formType)
            {
                case IWEnumFormType.FileOpen:
                    return FileOpenFormCount;
                case IWEnumFormType.FileSave:
                    return FileSaveFormCount;
                case IWEnumFormType.Browse:
                    return BrowseFormCount;
                default:
                    throw new InvalidOperationException();
            }
        }

        public void Reset(IWEnumFormType formType)
        {
            switch (formType)
            {
                case IWEnumFormType.FileOpen:
                    FileOpenFormCount = 0;
                    break;
                case IWEnumFormType.FileSave:
                    FileSaveFormCount = 0;
                    break;
                case IWEnumFormType.Browse:
                    BrowseFormCount = 0;
                    break;
                default:
                    throw new InvalidOperationException();
            }
        }
    }

    public class FormCache : IDisposable
    {
        private Dictionary<IWEnumFormType, IWForm> cache = new Dictionary<IWEnumFormType, IWForm>();
        private readonly FormCacheCounter counter = new FormCacheCounter();

        /// <summary>
        /// Trace: a form added with counter 0 is served by GetItem ten times, taking the counter to
        /// 10. The next Contains sees 10 &gt; 9, disposes the form, resets the counter and returns
        /// false, so the caller builds a fresh form.
        /// </summary>
        public bool Contains(IWEnumFormType type)
        {
            if (counter.Get(type) > 9 || !IsFormReuseSupported(type))
            {
                Remove(type);
            }
            return cache.ContainsKey(type);
        }

        /// <summary>
        /// False when the type is not cached, in which case the Remove call in Contains finds
        /// nothing to do.
        /// </summary>
        private bool IsFormReuseSupported(IWEnumFormType type)
        {
            return cache.ContainsKey(type) && cache[type].IsFormReuseSupported();
        }

        /// <summary>
        /// Returns null when nothing is cached, but the counter is incremented either way, so
        /// callers check Contains first.
        /// </summary>
        public IWForm GetItem(IWEnumFormType type, string baseUrl, object token, IWFormServerList list)
        {
            counter.Increment(type);

            IWForm form = null;
            if (cache.ContainsKey(type))
            {
                form = cache[type];
                form.SetBaseParameters(baseUrl, token, list);
            }
            return form;
        }

        /// <summary>
        /// The counter is reset only when an entry was actually removed.
        /// </summary>
        private void Remove(IWEnumFormType type)
        {
            if (cache.ContainsKey(type))
            {
                cache[type].Dispose();
                cache.Remove(type);
                counter.Reset(type);
            }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the type is already present, so this is
        /// called only after Contains returned false.
        /// </summary>
        public void Add(IWEnumFormType type, IWForm form)
        {
            cache.Add(type, form);
        }

        /// <summary>
        /// Exceptions from disposing one form are swallowed so the rest are still disposed;
        /// counters are not reset here.
        /// </summary>
        public void Dispose()
        {
            foreach (var kp in cache)
            {
                var form = kp.Value;
                if (form != null)
                {
                    try
                    {
                        form.Dispose();
                    }
                    catch
                    {
                    }
                }
            }
            cache.Clear();
        }

        /// <summary>
        /// Disposes every cached form, then starts over with an empty dictionary.
        /// </summary>
        public void Clear()
        {
            Dispose();
            cache.Clear();
            cache = new Dictionary<IWEnumFormType, IWForm>();
        }
    }
}
