/*
 * Turns the context items handed to a command into IWObjects collections. A context item may hold
 * a ready collection, a single object, an ArrayList of objects or ID strings, or one ID string;
 * GetWObjectsFromContextItems gathers any of these into one collection, turning strings into
 * WPartialDocument instances. GetFilteredWObjects instead keeps only objects of a requested type,
 * through FilteredWObjects, which relies on GetMatchingTypeObject for objects and
 * GetWObjectFromString for ID strings. The operations are static delegate fields rather than
 * methods, and the public ones are not readonly, so they can be reassigned at run time.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using System;
using System.Collections;

namespace Com.weldaVo.iwCommandUtilities
{
    public class WRetrieveWObjects
    {
        // Delegates
        public static Func<IWContextItems, IWObjects, IWObjects> GetSeledWObjects =
            (wContextItems, selectedObjects) =>
            {
                // The fixed default name means the single-object fallback is always enabled for
                // this call.
                return GetWObjectsFromContextItems(wContextItems, selectedObjects, "weldaVo.SelectedWObjects");
            };

        /// <summary>
        /// The item name defaults to weldaVo.SelectedWObjects. A collection replaces
        /// selectedObjects, and a single object is added to it. For the default name only, the
        /// single-object item is used as a fallback, and null is returned when that still gives
        /// nothing.
        /// </summary>
        public static Func<IWContextItems, IWObjects, string, IWObjects> GetWObjectsFromContextItems =
            (wContextItems, selectedObjects, contextItemName) =>
           {
               Log.TraceEnter();

               if (wContextItems == null)
               {
                   return null;
               }
               // Items are added to the caller's selectedObjects collection itself when it is not
               // null, not to a copy.
               IWObjects retWObj = selectedObjects;
               bool supportOlkSel = false;

               if (string.IsNullOrEmpty(contextItemName))
               {
                   contextItemName = "weldaVo.SelectedWObjects";
               }
               // Compared ignoring case, so any casing of the default name also enables the
               // fallback.
               if (string.Compare(contextItemName, "weldaVo.SelectedWObjects", true) == 0)
               {
                   supportOlkSel = true;
               }
               var wObject = wContextItems.ObjectByName(contextItemName);

               if (wObject is IWObjects)
               { // weldaVo.SelectedWObjects, always IWObjects
                   retWObj = wObject as IWObjects;
               }
               else if (wObject is IWObject)
               { // single IWObject
                   AddToWObjects(ref retWObj, (IWObject)wObject);
               }
               else if (wObject == null && supportOlkSel)
               { // weldaVo.SelectedWObject
                   if (wContextItems.ObjectByName("weldaVo.SelectedWObject") is IWObject selectedWObj)
                   {
                       AddToWObjects(ref retWObj, selectedWObj);
                   }
                   // Null is returned even when selectedObjects was passed in, if it is empty and
                   // no single selected object exists.
                   if (retWObj == null || retWObj.Count == 0)
                   {
                       Log.TraceExit(string.Format("missing context item: {0}.", "weldaVo.SelectedWObjects"));
                       return null;
                   }

               }

               // Runs after every branch; it only adds items when wObject is an ArrayList or a
               // non-empty string, and otherwise returns retWObj unchanged.
               retWObj = GetWObjectsFromIDArraies(retWObj, wObject);

               Log.TraceExit();

               return retWObj;
           };

        private static readonly Func<IWObjects, object, IWObjects> GetWObjectsFromIDArraies =
            (retSelectedObjects, objSelectedObjects) =>
            {
                // Elements that are neither IWObject nor string are skipped without notice.
                if (objSelectedObjects is ArrayList objArray)
                {
                    foreach (object objSelected in objArray)
                    {
                        if (objSelected is IWObject)
                        {
                            AddToWObjects(ref retSelectedObjects, objSelected as IWObject);
                        }
                        else if (objSelected is string)
                        {
                            // Each ID string becomes a WPartialDocument built from that string,
                            // whatever kind of object the ID names.
                            AddToWObjects(ref retSelectedObjects, new WPartialDocument(objSelected as string));
                        }
                    }
                }
                else
                {
                    if (objSelectedObjects is string sObjSelected && !string.IsNullOrEmpty(sObjSelected))
                    {
                        AddToWObjects(ref retSelectedObjects, new WPartialDocument(sObjSelected));
                    }
                }
                return retSelectedObjects;
            };

        /// <summary>
        /// Creates the collection only when there is something to add, so callers can start from
        /// null and a null object never creates one.
        /// </summary>
        private static void AddToWObjects(ref IWObjects retSelectedObjects, IWObject wObj)
        {
            if (wObj == null)
            {
                return;
            }

            if (retSelectedObjects == null)
            {
                retSelectedObjects = new WObjects();
            }
            retSelectedObjects.AddItem(wObj);
        }

        public static Func<IWContextItems, IWObject> GetSeledWObject =
            contextItems =>
            {
                // Null context items give null, and so does an item that is not an IWObject.
                return contextItems?.ObjectByName("weldaVo.SelectedWObject") as IWObject;
            };

        /// <summary>
        /// Makes up to three attempts: each element of an IWObjects collection, then the item
        /// itself as one object or ID string, then each element of an ArrayList. Each later attempt
        /// runs only if the earlier ones found nothing, and null is returned when all fail.
        /// </summary>
        public static Func<IWContextItems, string, IWEnumObjectSelectionType, IWEnumSelectionType, IWObjects> GetFilteredWObjects =
            (wContextItems, contextName, objectSelType, selectType) =>
            {
                if (wContextItems == null)
                {
                    return null;
                }
                Log.TraceEnter();

                object oSelectedObjs = null;
                IWObjects wSelectedWObjs = null;

                if (string.IsNullOrEmpty(contextName))
                {
                    contextName = "weldaVo.SelectedWObjects";
                }

                if ((oSelectedObjs = wContextItems.ObjectByName(contextName)) != null)
                {
                    if (oSelectedObjs is IWObjects wObjects)
                    {
                        foreach (IWObject wSelectedObj in wObjects)
                        {
                            wSelectedWObjs = FilteredWObjects(wSelectedWObjs, wSelectedObj, objectSelType);
                            // With single selection only the first element is examined, whether or
                            // not it matched; if it did not, the later attempts below run.
                            if (selectType == IWEnumSelectionType.iwSingleSelection)
                            { // select the first matching
                                break;
                            }
                        }
                    }
                    if (wSelectedWObjs == null || wSelectedWObjs.Count <= 0)
                    {
                        // Handles an item that is a single IWObject or an ID string; an ArrayList
                        // yields nothing here and is handled element by element next.
                        wSelectedWObjs = FilteredWObjects(wSelectedWObjs, oSelectedObjs, objectSelType);
                        if (wSelectedWObjs == null || wSelectedWObjs.Count <= 0)
                        {
                            if (oSelectedObjs is ArrayList idList)
                            {
                                foreach (var id in idList)
                                {
                                    wSelectedWObjs = FilteredWObjects(wSelectedWObjs, id, objectSelType);
                                    if (selectType == IWEnumSelectionType.iwSingleSelection)
                                    { // select the first matching
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                Log.TraceExit();
                return wSelectedWObjs;
            };

        /// <summary>
        /// Adds the type-matched form of one object or ID string and returns the collection,
        /// creating it on the first match; with no match the input, possibly null, comes back
        /// unchanged, and any other input type never matches.
        /// </summary>
        protected static Func<IWObjects, object, IWEnumObjectSelectionType, IWObjects> FilteredWObjects =
          (wSelectedWObjs, wSelObj, objectType) =>
          {
              IWObject objMatchingType = null;
              if (wSelObj is IWObject)
              {
                  objMatchingType = GetMatchingTypeObject(wSelObj as IWObject, objectType);
              }
              else if (wSelObj is string)
              {
                  objMatchingType = GetWObjectFromString(wSelObj, objectType);
              }


              if (objMatchingType != null)
              {
                  if (wSelectedWObjs == null)
                  {
                      wSelectedWObjs = new WObjects();
                  }
                  wSelectedWObjs.AddItem(objMatchingType);
              }
              return wSelectedWObjs;
          };

        protected static Func<IWObject, IWEnumObjectSelectionType, IWObject> GetMatchingTypeObject =
            (wObj, objectType) =>
            {
                Log.TraceEnter();

                // A null object or iwTypeUnknown skips filtering: the object is returned as given,
                // so null stays null.
                if (wObj == null || objectType == IWEnumObjectSelectionType.iwTypeUnknown)
                {
                    Log.TraceExit("status: IWEnumCallbackStatusType.iwUnknownType");
                    return wObj;
                }

                IWObject matchingTypeObj = null;
                switch (objectType)
                {
                    // For a workspace request a folder is replaced by its owning Workspace, so
                    // selecting a folder still yields a workspace.
                    case IWEnumObjectSelectionType.iwTypeWorkspace:
                        {
                            if (wObj is IWWorkspace)
                            {
                                matchingTypeObj = wObj;
                            }
                            else if (wObj is IWFolder)
                            {
                                matchingTypeObj = (wObj as IWFolder).Workspace;
                            }
                            break; ;
                        }
                    case IWEnumObjectSelectionType.iwTypeFolder:
                        {
                            if (wObj is IWFolder wfolder)
                            {
                                matchingTypeObj = wfolder;
                            }
                            break;
                        }
                    case IWEnumObjectSelectionType.iwTypeDocument:
                        {
                            if (wObj is IWDocument wdoc)
                            {
                                matchingTypeObj = wdoc;
                            }
                            break;
                        }
                    // Selection types not listed in this switch leave matchingTypeObj null, so
                    // they never match.
                    case IWEnumObjectSelectionType.iwTypeEmail:
                        {
                            if (wObj is IWEmail edoc)
                            {
                                matchingTypeObj = edoc;
                            }
                            break;
                        }
                }


                Log.TraceExit();
                return matchingTypeObj;
            };

        // OL may pass a string(docId)
        protected static Func<object, IWEnumObjectSelectionType, IWObject> GetWObjectFromString =
            (objSels, objectSelType) =>
            {
                IWObject retObj = null;
                if (objSels is string sObjSels)
                {
                    if (string.IsNullOrEmpty(sObjSels))
                    {
                        return null;
                    }

                    // A dot after the first character marks a document ID, e.g. db1!123.1; it is
                    // resolved to partial document info and then filtered by type through
                    // GetMatchingTypeObject.
                    if (sObjSels.LastIndexOf(".") > 0)
                    { // only document has .
                        retObj = WDocumentManager.GetPartialDocumentInfoFromID(sObjSels);
                        return GetMatchingTypeObject(retObj, objectSelType);
                    }

                    string database = string.Empty;
                    // The database is the text before the first '!', e.g. db1!42 gives db1; an ID
                    // with no '!' or starting with one has no database and yields null.
                    int dbIndex = sObjSels.IndexOf("!");

                    if (dbIndex > 0)
                    {
                        database = sObjSels.Substring(0, dbIndex);
                    }
                    if (string.IsNullOrEmpty(database))
                    {
                        return null;
                    }

                    // Only folder and workspace requests build an object from a dot-less ID, and
                    // it carries just ID and Database; any other requested type returns null.
                    if (objectSelType == IWEnumObjectSelectionType.iwTypeFolder)
                    {
                        retObj = new WFolder() { ID = sObjSels, Database = database };
                    }
                    else if (objectSelType == IWEnumObjectSelectionType.iwTypeWorkspace)
                    {
                        retObj = new WWorkspace() { ID = sObjSels, Database = database };
                    }
                }
                return retObj;
            };
    }
}
