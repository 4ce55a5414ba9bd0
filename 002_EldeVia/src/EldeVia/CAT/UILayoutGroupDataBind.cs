/*
 * Fills a LayoutGroup with one list prefab per GameObject in a bound list, and gives each child a
 * context whose owner is its value. SetContext finds an optional shared object pool, resubscribes
 * to owner changes and binds. Binding calls RebuildChildren, which clears the old children,
 * subscribes to list changes and picks an index range by page mode. AddValues runs the
 * CATCondition sub-objects on each value. A value that fails makes the oneMore callback append the
 * next data item, so a page still fills. A positive instantiate delay moves the adding into a
 * coroutine, and DoneAdding then sorts, reveals and re-lays out the children. In infinite-scroll
 * mode, OnScrolled appends further batches starting at nextIndex.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EldeVia.CAT.ObjectPooling;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.UI;

namespace EldeVia.CAT
{
    [CATAllowSubObjects(new[] { typeof(CATCondition) })]
    [RequireComponent(typeof(LayoutGroup))]
    public class UILayoutGroupDataBind : DataBindBase
    {
        #region Variables

        // The source data; each entry in range becomes one child, and any change to it triggers a
        // full rebuild.
        public GameObjectListValue objectListValue;
        // Instantiated for each item only when no object pool was found.
        public GameObject listPrefab;

        /// <summary>
        /// if this is Paginated, then instead of showing all items, we show only items from itemsPerPage * currentPage to itemsPerPage * currentPage + itemsPerPage
        /// </summary>
        public PageMode pageMode;

        /// <summary>
        /// If pageMode is Paginated then only this number of items will be shown per page
        /// </summary>
        public IntegerValue itemsPerPage;

        /// <summary>
        /// if pageMode is InfiniteScroll, then this is the point where we will start fetching new items from the given data... it is the scrolled distance from the end of the list, in layout units
        /// </summary>
        public FloatValue fetchMoreItemsPosition;

        // Chooses which scroll axis OnScrolled measures when deciding to fetch more.
        public BoolValue scrollHorizontal;

        // When its reference target type is None, items are read in list order. Otherwise they are
        // read through GetSortedRange and reordered again in SortChildren.
        public UntypedValue sortField;

        public SortDirection sortDirection;

        // A value above zero makes items appear one at a time, this many seconds apart, through
        // AddValuesC.
        public FloatValue instantiateDelay;

        // Shown next to the list while the delayed coroutine is adding items, and destroyed in
        // DoneAdding.
        public GameObject waitPrefab;

        // When set, values with the same GameObject name collapse into one child whose holder gets
        // a CollapsedListItem of all of them.
        public bool excludeDuplicates;

        // When it is non-empty and the conductor provides an IObjectPoolService, children are
        // acquired from and returned to this named pool instead of being instantiated and
        // destroyed.
        public StringValue objectPoolName;

        // Replaced on every rebuild, so only one list subscription is live at a time.
        private EventSubscription dataSub;

        // True while items are being added. OnScrolled ignores scrolling then, and the coroutine
        // stops early if it is cleared.
        private bool addingValues;
        // Kept so that a rebuild can stop a delayed add that is still running.
        private Coroutine addingCoroutine;

        private int currentPage;
        private LayoutGroup layoutGroup;
        // The created list items in the order they were added; they are destroyed or returned to
        // the pool on each rebuild.
        private List<GameObject> children;
        private ScrollRect scrollRect;
        private GameObject waitInstance;

        // The index of the next data item not yet read. It survives rebuilds, so in
        // infinite-scroll mode a rebuilt list shows as many items as were already loaded.
        private int nextIndex;
        private ObjectPool pool;

        #endregion

        #region Properties

        public int CurrentPage
        {
            get
            {
                return currentPage;
            }
            set
            {
                // The upper bound is applied first. With no data, PageCount is 0, so the page ends
                // up as 0.
                if (value >= PageCount)
                {
                    value = PageCount - 1;
                }
                if (value < 0)
                {
                    value = 0;
                }
                currentPage = value;
                // Before Start the page is only stored, and the first rebuild uses it.
                if (started)
                {
                    RebuildChildren();
                }
            }
        }

        // Rounds up: 25 items at 10 per page give 2 full pages plus a remainder of 5, so 3 pages.
        // itemsPerPage must not be zero here.
        public int PageCount
        {
            get
            {
                int size = itemsPerPage.GetValue(context);
                int dataSize = objectListValue.Count(context);
                
                if(dataSize % size == 0)
                {
                    return dataSize / size;
                }
                return dataSize / size + 1;
            }
        }

        // Read again on every call, so each value is checked against the current condition
        // sub-objects.
        private List<CATCondition> Conditions
        {
            get
            {
                return FilterChildren<CATCondition>();
            }
        }
        #endregion

        #region Mono

        protected void Awake()
        {
            layoutGroup = GetComponent<LayoutGroup>();
            children = new List<GameObject>();
        }

        protected override void Start()
        {
            base.Start();

            // Rebuilds only if a context was already set; otherwise SetContext's BindData does it
            // later.
            if (context != null)
            {
                RebuildChildren();
            }
        }

        protected override void BindData()
        {
            base.BindData();
            RebuildChildren();
        }
        #endregion

        #region Construction
        public override void SetContext(CATContext newContext)
        {
            // While inactive, the new context is only stored and nothing is bound.
            if (!gameObject.activeInHierarchy)
            {
                setNewContext = newContext;
                return;
            }

            // Before Start has run, binding is postponed through DelaySetContext.
            if (!started)
            {
                setNewContext = newContext;
                StartCoroutine(DelaySetContext());
                return;
            }

            //lookup our shared list pool
            string poolName = objectPoolName.GetValue(newContext);
            // If the name is empty or no pool service exists, the pool field keeps whatever it
            // held before.
            if (!string.IsNullOrEmpty(poolName))
            {
                var conductor = Conductor.GetConductor();
                if (conductor != null)
                {
                    var poolService = conductor.GetLocalServiceByInterface<IObjectPoolService>();
                    if (poolService != null)
                    {
                        pool = poolService.GetPool(poolName);
                    }
                }
            }

            // remove the old bind subscriptions
            GameObject newOwner = bindTo.First(newContext);

            // Drops the subscriptions to the previous owner before new ones are added.
            for (int i = 0; i < bindSubs.Count; ++i)
            {
                if (bindSubs[i] != null)
                {
                    bindSubs[i].Unsubscribe();
                }
            }

            if (bindTo.DataBindings != null)
            {
                for (int i = 0; i < bindTo.DataBindings.Count; ++i)
                {
                    // Each binding event updates the owner of the current context field. A
                    // GameObject is used directly, a non-empty list gives its first element, and a
                    // Component gives its gameObject. Any event then rebinds, even when the data
                    // matched none of these.
                    bindSubs.Add(bindTo.DataBindings[i].Subscribe(bindTo.referenceName, (CATEvent obj) =>
                    {
                        if (obj.data is GameObject)
                        {
                            context.owner = obj.data as GameObject;
                        }
                        else if (obj.data is List<GameObject>)
                        {
                            if ((obj.data as List<GameObject>).Count > 0)
                            {
                                context.owner = (obj.data as List<GameObject>)[0];
                            }
                        }
                        else if (obj.data is Component)
                        {
                            context.owner = (obj.data as Component).gameObject;
                        }

                        BindData();
                    }));
                }
            }

            // The event handlers above read the context field when they fire, so they act on this
            // new context.
            context = new CATContext(newContext, newOwner);

            BindData();
        }


        // Every rebuild starts from scratch: it removes all children, then reads the range anew.
        private void RebuildChildren()
        {
            // Is null only before Awake has run, when there is nothing to rebuild into.
            if (layoutGroup == null)
            {
                return;
            }
            for (int i = 0; i < children.Count; ++i)
            {
                if(pool == null)
                {
                    Destroy(children[i]);
                }
                else
                {
                    pool.Return(children[i]);
                }
                
            }
            children.Clear();

            int dataLength = objectListValue.Count(context);

            if (dataSub != null)
            {
                dataSub.Unsubscribe();
            }

            // Any change to the list triggers another full rebuild.
            dataSub = objectListValue.Subscribe(context, (obj) =>
            {
                RebuildChildren();
            });

            int startIndex = 0;

            int endIndex = dataLength;

            // Shows one page. For 25 items at 10 per page on page 2, startIndex is 20 and endIndex
            // is clamped from 30 to 25.
            if (pageMode == PageMode.Paginated)
            {
                int size = itemsPerPage.GetValue(context);
                startIndex = size * currentPage;
                // A page past the data goes back to the start. For 5 items at 10 per page on page
                // 1, startIndex 10 becomes 5 − 10 = −5, then 0, and endIndex is 5.
                if (startIndex > dataLength)
                {
                    startIndex = dataLength - startIndex;
                    if (startIndex < 0)
                    {
                        startIndex = 0;
                    }
                }
                endIndex = startIndex + size;
                if (endIndex > dataLength)
                {
                    endIndex = dataLength;
                }
            }
            else if (pageMode == PageMode.InfiniteScroll)
            {
                // The scroll listener is attached once, to the nearest ScrollRect among the
                // parents, which must exist in this mode.
                if (scrollRect == null)
                {
                    scrollRect = GetComponentInParent<ScrollRect>();
                    scrollRect.onValueChanged.AddListener(OnScrolled);
                }
                
                // Loads the first batch, or as far as earlier scrolling reached. For example, at
                // 10 per page with nextIndex at 30, it loads 0 to 30 again.
                int size = itemsPerPage.GetValue(context);
                endIndex = startIndex + size;
                if( nextIndex > 0 && nextIndex > startIndex + size)
                {
                    endIndex = nextIndex;
                }
                
                if (endIndex > dataLength)
                {
                    endIndex = dataLength;
                }
            }

            // Stops a delayed add that is still running, so its items do not join the new set.
            if(addingCoroutine != null)
            {
                StopCoroutine(addingCoroutine);
            }

            // The oneMore callback and later scroll batches continue from here.
            nextIndex = endIndex;
            // Appends the single next item to the list being processed, in sorted order when a
            // sort field is set. It does nothing once the data is exhausted.
            Action<List<GameObject>> oneMore = (l) => {
                if (nextIndex >= dataLength)
                {
                    return;
                }
                if(sortField.referenceTarget.type == CATargetType.None)
                {
                    l.AddRange(objectListValue.GetRange(context, nextIndex, 1));
                }
                else
                {
                    l.AddRange(objectListValue.GetSortedRange(context, nextIndex, 1, sortDirection, sortField));
                }
                nextIndex++;
            };

            // Any page mode other than the two above shows the whole range, from 0 to dataLength.
            if(sortField.referenceTarget.type == CATargetType.None)
            {
                AddValues(objectListValue.GetRange(context, startIndex, endIndex - startIndex), oneMore);
            }
            else
            {
                AddValues(objectListValue.GetSortedRange(context, startIndex, endIndex - startIndex, sortDirection, sortField), oneMore);
            }
            
        }

        #endregion

        #region Paging


        // Loads the next batch once the distance left to the end of the list drops below
        // fetchMoreItemsPosition.
        private void OnScrolled(Vector2 position)
        {
            if (children.Count == 0)
            {
                return;
            }

            // Waits until the current batch has been added.
            if (addingValues)
            {
                return;
            }

            

            //based on the direction, check if we're close to the bottom
            float scrollPosition = 0f;
            // Normalized x is 0 at the left and y is 0 at the bottom, so both formulas give the
            // distance left to the list's end. For a vertical list with y at 0.1 and
            // preferredHeight at 2000, that is 200, which fetches more when the threshold is 300.
            if (scrollHorizontal.GetValue(context))
            {
                scrollPosition = (1 - position.x) * layoutGroup.preferredWidth;
            }
            else
            {
                scrollPosition = position.y * layoutGroup.preferredHeight;
            }
            if (scrollPosition < fetchMoreItemsPosition.GetValue(context))
            {
                int dataLength = objectListValue.Count(context);
                int startIndex = nextIndex;
                // The next batch holds up to itemsPerPage items and is clamped to the data length.
                int endIndex = startIndex + itemsPerPage.GetValue(context);
                if (endIndex >= dataLength)
                {
                    endIndex = dataLength;
                }
                if (startIndex == endIndex)
                {
                    //already at the end
                    return;
                }

                if (startIndex >= dataLength)
                {
                    return;
                }
                
                // Advances before adding, so items that oneMore pulls in follow this batch.
                nextIndex = endIndex;
                Action<List<GameObject>> oneMore = (l) => {
                    if(nextIndex >= dataLength)
                    {
                        return;
                    }
                    // Reads in the same order as the main range, sorted when a sort field is set.
                    if(sortField.referenceTarget.type == CATargetType.None)
                    {
                        l.AddRange(objectListValue.GetRange(context, nextIndex, 1));
                    }
                    else
                    {
                        l.AddRange(objectListValue.GetSortedRange(context, nextIndex, 1, sortDirection, sortField));
                    }
                    nextIndex++;
                };
                if(sortField.referenceTarget.type == CATargetType.None)
                {
                    AddValues(objectListValue.GetRange(context, startIndex, endIndex - startIndex), oneMore);
                }
                else
                {
                    AddValues(objectListValue.GetSortedRange(context, startIndex, endIndex - startIndex, sortDirection, sortField), oneMore);
                }
            }
        }

        #endregion

        #region Values

        // Checks one value against every condition sub-object, each with a context whose owner is
        // that value and a shared output list. The result is true only if all of them return true,
        // and also when there are no conditions.
        private Deferred RunConditions(GameObject value)
        {
            CATContext copyContext = new CATContext(context, value);

            List<CATCondition> conditions = Conditions;
            var tasks = new List<Deferred>();
            List<GameObject> conditionObjects = new List<GameObject>();
            foreach (CATCondition condition in conditions)
            {
                tasks.Add(condition.Check(copyContext, conditionObjects));
            }

            return Deferred.GatherResults(tasks).AddCallback(delegate (object result, System.Object[] args)
            {
                List<System.Object> resultList = result as List<System.Object>;
                for (int i = 0; i < resultList.Count; ++i)
                {
                    if (!(bool)resultList[i])
                    {
                        return false;
                    }
                }
                return true;
            });
        }

        // Reorders the children by sortField, read with each child's first DataBindBase Binding as
        // the owner. The first child's sibling index is used as the base, so the block keeps its
        // place among other siblings.
        private void SortChildren()
        {
            int siblingStart = 0;
            if (children.Count > 0)
            {
                siblingStart = children[0].transform.GetSiblingIndex();
            }
            // One context is reused, and its owner is switched before each key is read.
            CATContext localContext = new CATContext(context);
            if (sortDirection == SortDirection.descending)
            {
                children = children.OrderByDescending(c => {
                    localContext.owner = c.GetComponentInChildren<DataBindBase>().Binding;
                    return sortField.GetValue(localContext);
                }).ToList();
            }
            else
            {
                children = children.OrderBy(c => {
                    localContext.owner = c.GetComponentInChildren<DataBindBase>().Binding;
                    return sortField.GetValue(localContext);
                }).ToList();
            }

            for (int i = 0; i < children.Count; ++i)
            {
                children[i].transform.SetSiblingIndex(i + siblingStart);
            }
        }

        // Re-sorting is a full rebuild, which reads the sorted range again. It does nothing until
        // a context exists.
        public void Resort()
        {
            if (context == null)
            {
                return;
            }
            RebuildChildren();
        }


        // Adds the passed values as children once they pass their conditions, then calls
        // DoneAdding.
        private Deferred AddValues(List<GameObject> values, Action<List<GameObject>> oneMore)
        {
            float iDelay = instantiateDelay.GetValue(context);
            // With a delay, adding runs in AddValuesC, and the returned Deferred fires when that
            // coroutine ends.
            if (iDelay > 0)
            {
                var dfrd = new Deferred();
                addingCoroutine = StartCoroutine(AddValuesC(values, dfrd, oneMore));
                return dfrd;
            }

            if (context == null)
            {
                return Deferred.Succeed(false);
            }

            addingValues = true;
            try
            {
                List<Deferred> tasks = new List<Deferred>();
                var selectedValues = new List<GameObject>();
                // values.Count is read on every pass, so items that oneMore appends for failed
                // values are processed in this loop too.
                for (int i = 0; i < values.Count; ++i)
                {
                    GameObject value = values[i];

                    tasks.Add(RunConditions(value).AddCallback(delegate (object result, System.Object[] args)
                    {
                        if (!(bool)result)
                        {
                            //condition did not pass, get another item
                            oneMore.Invoke(values);
                            return null;
                        }

                        var holder = value.GetComponent<ObjectHolderComponent>();
                        // Without an ObjectHolderComponent, the duplicate handling is skipped and
                        // the value is always added.
                        if(holder != null)
                            if(excludeDuplicates){
                            
                            // Only the first value with a given name gets a row. Its
                            // CollapsedListItem gathers every value in this batch that has the
                            // same name.
                            if (selectedValues.Any(o => o.name == value.name))
                            {
                                return null;
                            }

                            var items = values.Where(o => o.name == value.name).ToList();
                            holder.ListItem = new CollapsedListItem(items);
                            selectedValues.Add(value);
                             
                        }else{
                            holder.ListItem = new CollapsedListItem(value);
                        }
                            
                        

                        GameObject listItem;
                        CATContext copyContext = new CATContext(context, value);
                        // The context is set on the prefab root and its direct children only;
                        // deeper DataBindBase components get no context here.
                        if (pool == null)
                        {
                            listItem = Instantiate(listPrefab);
                            listItem.transform.SetParent(layoutGroup.transform, false);
                            DataBindBase bind = listItem.GetComponent<DataBindBase>();
                            if (bind != null)
                            {
                                bind.SetContext(copyContext);
                            }

                            for (int k = 0; k < listItem.transform.childCount; ++k)
                            {
                                bind = listItem.transform.GetChild(k).GetComponent<DataBindBase>();
                                if (bind == null)
                                {
                                    continue;
                                }
                                bind.SetContext(copyContext);
                            }
                        }
                        else
                        {
                            // The pool parents the item and applies the context.
                            listItem = pool.Acquire(layoutGroup.transform, copyContext);
                        }

                        children.Add(listItem);

                        return null;
                    }));
                }

                // DoneAdding runs after every condition callback has finished.
                return Deferred.GatherResults(tasks).AddCallback(DoneAdding);
            }
            finally
            {
                addingValues = false;
            }
        }

        // Adds items one at a time, waiting for each condition result in order and keeping each
        // new item hidden. After the last item it calls DoneAdding and resolves the Deferred with
        // true.
        private IEnumerator AddValuesC(List<GameObject> values, Deferred dfrd, Action<List<GameObject>> oneMore)
        {
            addingValues = true;
            try
            {
                float delay = instantiateDelay.GetValue(context);

                // Only one wait indicator exists, placed under this object's parent.
                if (waitInstance == null && waitPrefab != null)
                {
                    waitInstance = Instantiate(waitPrefab, transform.parent);
                }
                var selectedValues = new List<GameObject>();

                for (int i = 0; i < values.Count; ++i)
                {
                    GameObject value = values[i];

                    // A cleared flag ends the coroutine before the next item.
                    if (!addingValues)
                    {
                        //cancel adding
                        yield break;
                    }

                    Deferred promise = RunConditions(value);
                    yield return promise;

                    if (!(bool)promise.result)
                    {
                        //condition did not pass, get another item
                        oneMore.Invoke(values);
                        continue;
                    }

                    // Unlike the immediate path, a value whose name was already taken is skipped
                    // even without a holder.
                    if (excludeDuplicates)
                    {

                        if (selectedValues.Any(o => o.name == value.name))
                        {
                            continue;
                        }

                        var items = values.Where(o => o.name == value.name).ToList();
                        var holder = value.GetComponent<ObjectHolderComponent>();
                        if (holder != null)
                        {
                            // An existing collapsed item is extended. AddItem skips GameObjects it
                            // already holds, so they are not counted twice.
                            if (holder.ListItem == null)
                            {
                                holder.ListItem = new CollapsedListItem(items);
                            }
                            else
                            {
                                holder.ListItem.AddRange(items);
                            }
                        }
                        selectedValues.Add(value);
                    }

                    CATContext copyContext = new CATContext(context, value);

                    GameObject listItem;
                    if (pool == null)
                    {
                        listItem = Instantiate(listPrefab);
                        listItem.transform.SetParent(layoutGroup.transform, false);
                        DataBindBase bind = listItem.GetComponent<DataBindBase>();
                        if (bind != null)
                        {
                            bind.SetContext(copyContext);
                        }

                        for (int k = 0; k < listItem.transform.childCount; ++k)
                        {
                            bind = listItem.transform.GetChild(k).GetComponent<DataBindBase>();
                            if (bind == null)
                            {
                                continue;
                            }
                            bind.SetContext(copyContext);
                        }
                    }
                    else
                    {
                        listItem = pool.Acquire(layoutGroup.transform, copyContext);
                    }

                    children.Add(listItem);


                    // hide the added item until adding is done
                    CanvasGroup cgrp = listItem.GetOrAddComponent<CanvasGroup>();
                    // The item stays invisible until DoneAdding sets alpha back to 1.
                    cgrp.alpha = 0;
                    yield return new WaitForSeconds(delay);
                }
                DoneAdding(null, null);
                dfrd.Callback(true);
            }
            finally
            {
                addingValues = false;
                addingCoroutine = null;
            }
        }

        // Sorts when a sort field is set, removes the wait indicator, reveals the items and
        // re-lays out the list.
        private object DoneAdding(object result, object[] args)
        {
            if (sortField.referenceTarget.type != CATargetType.None)
            {
                SortChildren();
            }

            if (waitInstance != null)
            {
                Destroy(waitInstance);
                waitInstance = null;
            }

            // make the items visible again
            for (int i = 0; i < children.Count; ++i)
            {
                GameObject listItem = children[i];
                CanvasGroup cgrp = listItem.GetComponent<CanvasGroup>();
                if (cgrp != null)
                {
                    cgrp.alpha = 1;
                }
            }

            // GetComponentsInParent includes this object, so this layout and every enclosing one
            // are rebuilt at once. The sizes that OnScrolled reads are then current in the same
            // frame.
            var rebuildMe = GetComponentsInParent<LayoutGroup>();

            foreach(var rebuild in rebuildMe)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(rebuild.transform as RectTransform );
            }
          
            return null;
        }

        #endregion

        // A list prefab is required even when a pool is configured.
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("objectListValue"));

            if (listPrefab == null)
            {
                results.Add(ValidationResult.Error(this, "listPrefab", "Must specify a prefab to use."));
            }

            return results;
        }

        // Hands pooled children back to the pool; without a pool it does nothing.
        public override void OnClose()
        {
            if (pool != null)
            {
                for(int i = 0; i < children.Count; ++i)
                {
                    pool.Return(children[i]);
                }
            }
        }
    }
}
