/*
 * Base view component with three stores built on demand: a cached Transform, event callbacks keyed
 * by integer, and child views grouped under string tags. The event and view dictionaries start
 * null, are created by the first add, and go back to null when their last entry is removed, so
 * each reader checks for null first. Child views form a tree through each view's own ViewMap.
 * Views, ViewsByTag and their typed forms walk it depth-first, parent before descendants, skipping
 * destroyed Unity objects. UpdateRemovedViews prunes destroyed entries, and IsDoneHierarchy polls
 * each IWaitable in the tree.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;


namespace com.quaretra.project.app.view
{
public abstract class MainView : NView
{
    protected MainView() {}

    void ShowPanels()
    {
        // GetComponentsInChildren without includeInactive returns only panels on active objects,
        // so panels under inactive children are not touched.
        var panels = gameObject.GetComponentsInChildren<UIPanel>();
        foreach(var p in panels)
        {
            p.enabled = true;
        }
    }

    void HidePanels()
    {
        var panels = gameObject.GetComponentsInChildren<UIPanel>();
        foreach(var p in panels)
        {
            p.enabled = false;
        }
    }
}

public class NView : MonoBehaviour, IEnumerable
{
    #region CachedTransform
        
        Transform CachedTransform_;
        public 
        Transform CachedTransform
        {
            get
            {
                // Unity's overloaded == also treats a destroyed Transform as null, so the lookup
                // is repeated in that case; otherwise transform is read only once.
                if(null == CachedTransform_)
                {
                    CachedTransform_ = this.transform;
                }

                return CachedTransform_;
            }
        }

    #endregion        

    #region Event

        /// <summary>
        /// Null until the first AddEvent, and reset to null when RemoveEvent empties it.
        /// </summary>
        public Dictionary<int, Action<int, GameObject>> Events { get; set; }

        /// <summary>
        /// Does nothing when no callback is stored for key or the stored callback is null; the key
        /// is passed back to the callback along with go.
        /// </summary>
        public void DoEvent(int key, GameObject go = null)
        {
            Action<int, GameObject> action;
            if( null != Events && Events.TryGetValue(key, out action) )
            {
                if( null != action ) action(key, go);
            }
        }

        public void AddEvent(int key, Action<int, GameObject> action)
        {
            if(null == Events)
            {
                Events = new Dictionary<int, Action<int, GameObject>>();
            }

            // Dictionary.Add throws ArgumentException for a key already present, so a second
            // AddEvent with the same key fails instead of replacing or combining callbacks.
            Events.Add( key, action );
        }

        public bool RemoveEvent(int key)
        {
            if(null == Events) return false;

            var removed = Events.Remove(key);

            // An emptied dictionary is discarded, so Events is null exactly when no callbacks
            // remain.
            if(0 == Events.Count)
            {
                Events = null;
            }

            return removed;
        }

        public Action<int, GameObject> FindEvent(int key)
        {
            if(null == Events) return null;

            Action<int, GameObject> action;
            if(Events.TryGetValue(key, out action))
            {
                return action;
            }

            return null;
        }        

    #endregion

    #region View Hierarchy

        /// <summary>
        /// Maps each tag to the child views added under it, in insertion order; null while no tag
        /// is stored.
        /// </summary>
        public Dictionary<string, LinkedList<NView>> ViewMap { get; private set; }

        /// <summary>
        /// Returns the list for tag, creating the map and the list as needed, so callers can append
        /// without checks.
        /// </summary>
        private LinkedList<NView> OpenList(string tag)
        {
            if(null == ViewMap)
            {
                ViewMap = new Dictionary<string, LinkedList<NView>>();
            }

            LinkedList<NView> list;
            if(false == ViewMap.TryGetValue(tag, out list))
            {
                list = new LinkedList<NView>();
                ViewMap.Add(tag, list);
            }

            return list;
        }

        public void AddView(string tag, NView view)
        {
            // Unity's bool conversion rejects null and destroyed views, so they are never stored.
            if(view)
            {
                var list = OpenList(tag);
                list.AddLast(view);
            }
        }

        public void AddViews(string tag, IEnumerable<NView> views)
        {
            // The tag's list is created even if every view is skipped, which leaves an empty list
            // under the tag.
            var list = OpenList(tag);
            foreach(var view in views)
            {
                if(view)
                {
                    list.AddLast(view);
                }
            }
        }

        public bool RemoveView(string tag, NView view)
        {
            if(null == ViewMap) return false;

            LinkedList<NView> list;
            // LinkedList.Remove drops only the first occurrence, so a view added twice under one
            // tag needs two calls.
            if(ViewMap.TryGetValue(tag, out list) && list.Remove(view))
            {
                if(0 == list.Count)
                {
                    // An emptied tag is removed through RemoveViews, which may also reset ViewMap
                    // to null.
                    RemoveViews(tag);
                }

                return true;
            }

            return false;
        }

        public bool RemoveViews(string tag)
        {
            if(null == ViewMap) return false;

            if(ViewMap.Remove(tag))
            {
                if(0 == ViewMap.Count)
                {
                    ViewMap = null;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the stored list itself, so changes made to it show up in ViewMap; null when the
        /// tag is absent.
        /// </summary>
        public LinkedList<NView> FindViews(string tag)
        {
            if(null == ViewMap) return null;

            LinkedList<NView> views;
            if(ViewMap.TryGetValue(tag, out views))
            {
                return views;
            }

            return null;
        }

        /// <summary>
        /// Enumerating a view yields only its direct children, one tag list after another, each in
        /// insertion order.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            foreach (var view in Views(false))
			{
				yield return view;
			}
        }

        /// <summary>
        /// Depth-first: each live child is yielded, then, when withHierarchy is set, all of its
        /// descendants before the next child. If A holds B and B holds C, A.Views(true) gives B,
        /// then C.
        /// </summary>
        public IEnumerable Views(bool withHierarchy = false)
        {
            if(null != ViewMap)
            {
                foreach(var list in ViewMap.Values)
                {
                    foreach(var view in list)
                    {
                        if(view)
                        {
                            yield return view;

                            // find in the hierarchy
                            if(withHierarchy)
                            {
                                foreach(var v in view.Views(withHierarchy))
                                {
                                    yield return v;
                                }
                            }
                        }
                    }
                }                
            }
        }

        public IEnumerable<T> Views<T>(bool withHierarchy = false)
            where T : class
        {
            if(null != ViewMap)
            {
                foreach(var list in ViewMap.Values)
                {
                    foreach(var view in list)
                    {
                        if(view)
                        {
                            // Children that are not T are left out of the output but still
                            // searched, so a T nested below a non-T view is still found.
                            if(view is T)
                            {
                                yield return view as T;
                            }

                            // find in the hierarchy
                            if(withHierarchy)
                            {
                                foreach(var v in view.Views<T>(withHierarchy))
                                {
                                    yield return v;
                                }
                            }
                        }
                    }
                }                
            }
        }

        /// <summary>
        /// With withHierarchy, this first yields the views under tag here, each followed by its
        /// same-tag descendants, then searches the children under every other tag. If A holds B
        /// under "x" and C under "y", and C holds D under "x", A.ViewsByTag("x", true) yields B,
        /// B's "x" descendants, then D.
        /// </summary>
        public IEnumerable<NView> ViewsByTag(string tag, bool withHierarchy = false)
        {
            if(null != ViewMap)
            {
                LinkedList<NView> find;
                if(ViewMap.TryGetValue(tag, out find))
                {
                    foreach(var view in find)
                    {
                        if(view)
                        {
                            yield return view;

                            // find in the hierarchy
                            if(withHierarchy)
                            {
                                foreach(var v in view.ViewsByTag(tag, true))
                                {
                                    yield return v;
                                }
                            }
                        }
                    }
                }

                if(withHierarchy)
                {
                    foreach(var list in ViewMap.Values)
                    {
                        // Skips the list already walked above so its subtrees are not searched
                        // twice; when tag is absent, find stays null and every list is searched.
                        if(find == list) continue;

                        foreach(var view in list)
                        {
                            if(view)
                            {
                                foreach(var v in view.ViewsByTag(tag, true))
                                {
                                    yield return v;
                                }
                            }
                        }
                    }
                }
            }
        }

        public IEnumerable<T> ViewsByTag<T>(string tag, bool withHierarchy = false)
            where T : class
        {
            if(null != ViewMap)
            {
                LinkedList<NView> find;
                if(ViewMap.TryGetValue(tag, out find))
                {
                    foreach(var view in find)
                    {
                        if(view)
                        {
                            // As in the untyped version, only T matches are yielded, but every
                            // live view under the tag is descended into.
                            if(view is T)
                            {
                                yield return view as T;
                            }

                            // find in the hierarchy
                            if(withHierarchy)
                            {
                                foreach(var v in view.ViewsByTag<T>(tag, true))
                                {
                                    yield return v;
                                }
                            }
                        }
                    }
                }

                if(withHierarchy)
                {
                    foreach(var list in ViewMap.Values)
                    {
                        if(find == list) continue;

                        foreach(var view in list)
                        {
                            if(view)
                            {
                                foreach(var v in view.ViewsByTag<T>(tag, true))
                                {
                                    yield return v;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes destroyed views from every tag list and, with withHierarchy, from the lists of
        /// surviving descendants, and returns the total number removed.
        /// </summary>
        public int UpdateRemovedViews(bool withHierarchy = false)
        {
            if(null == ViewMap) return 0;

            int removedCount = 0;
            LinkedList<string> keysToRemove = null;

            foreach(var item in ViewMap)
            {
                LinkedList<NView> list = item.Value;

                LinkedListNode<NView> node = list.First;
                while(node != null)
                {
                    var view = node.Value;
                    if(!view)
                    {
                        // destroyed

                        var nextNode = node;
                        // The next node is taken before removal, because a node removed from a
                        // LinkedList no longer links to its neighbours.
                        node = node.Next;

                        list.Remove(nextNode);

                        ++removedCount;

                        // Emptied tags are only queued here, because removing keys from ViewMap
                        // while it is being enumerated would throw.
                        if(0 == list.Count)
                        {
                            if(null == keysToRemove)
                            {
                                keysToRemove = new LinkedList<string>();
                            }

                            keysToRemove.AddLast(item.Key);
                        }
                    }
                    else
                    {
                        node = node.Next;

                        // find in the hierarchy
                        if(withHierarchy)
                        {
                            removedCount += view.UpdateRemovedViews(withHierarchy);
                        }
                    }
                }
            }

            // clean up
            if(null != keysToRemove)
            {
                foreach(var key in keysToRemove)
                {
                    ViewMap.Remove(key);
                }

                // For example, a single tag whose two views are both destroyed returns 2 and
                // leaves ViewMap null.
                if(0 == ViewMap.Count)
                {
                    ViewMap = null;
                }
            }

            return removedCount;
        }
        
        public bool IsDoneHierarchy
        {
            get
            {
                // True when every IWaitable anywhere below reports IsDone, and also when there are
                // none; stops at the first one that is not done.
                foreach(var v in Views<IWaitable>(true))
                {
                    if(false == v.IsDone) return false;
                }

                return true;
            }
        }
    #endregion
}

}
