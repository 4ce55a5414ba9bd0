/*
 * Describes where a CAT component should look for GameObjects and resolves that description into a
 * list at runtime. GetTargets runs a fixed pipeline. It picks base objects by type, narrows or
 * expands them by a child path, optionally swaps each for its data binding, and then optionally
 * replaces each with what its referenceName variable or member points to. Named, Tagged and Player
 * lookups share one weakly held name service fetched through the Conductor. They fall back to
 * Unity scene searches when there is no service or no result. Each call rebuilds the list from
 * scratch; only the service reference and the binding list persist between calls.
 */
using System.Collections.Generic;
using System.Reflection;
using EldeVia.CAT.Extensions;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT
{
    [System.Serializable]
    public class CATarget : IValidatable
    {
        /// <summary>
        /// Defaults to the owning object, so a newly created target points at the object in the
        /// context's owner.
        /// </summary>
        public CATargetType type = CATargetType.Owner;
        /// <summary>
        /// Used as the object name for Named and as the tag for Tagged.
        /// </summary>
        public string named;
        /// <summary>
        /// Optional child path applied after the base lookup. A trailing * selects children, as
        /// handled in GetTargets.
        /// </summary>
        public string path;
        /// <summary>
        /// For Local and Global this is the scope or global key. For other types it is the variable
        /// or member looked up on each found object.
        /// </summary>
        public string referenceName;
        public bool useBinding;
        /// <summary>
        /// Passed to every DataBindingEvents this target binds while resolving referenceName
        /// through reflection.
        /// </summary>
        public BindingCheckFrequency bindingCheckFrequency;

        private const string PLAYER = "Player";
        /// <summary>
        /// Holds the name service weakly, so this target does not keep it alive. Once it is
        /// collected, the next lookup fetches it again from the Conductor.
        /// </summary>
        private System.WeakReference weakNameService;

        /// <summary>
        /// Records each DataBindingEvents bound by this target so that the same component is bound
        /// at most once. It stays null until the first reflection lookup.
        /// </summary>
        private List<DataBindingEvents> dataBindings;

        public List<DataBindingEvents> DataBindings {
            get { return dataBindings; }
        }

        public CATarget()
        {

        }

        public CATarget(CATargetType type_, string named_ = null)
        {
            type = type_;
            named = named_;
        }

        /// <summary>
        /// Always returns a new list. None, or any type without a case, yields an empty list, which
        /// passes through the later stages unchanged.
        /// </summary>
        public List<GameObject> GetTargets(CATContext context)
        {
            List<GameObject> res = new List<GameObject>();

            switch (type) {
                case CATargetType.Owner:
                    if (context.owner != null) {
                        res.Add(context.owner);
                    }
                    break;
                case CATargetType.Targeted:
                    // Copies the targets carried in the context.
                    res.AddRange(context.targets);
                    break;
				case CATargetType.Named:
					Conductor c = Conductor.GetConductor ();
					EldeVia.Name.INameService os = null;
					List<GameObject> namedObjects = null;
					if (c != null) {
						// The service is fetched again only when none was cached or the weak
						// reference has been collected. Tagged and Player repeat the same check.
						if (null == weakNameService || null == (os = weakNameService.Target as EldeVia.Name.INameService)) {
							weakNameService = new System.WeakReference (c.GetLocalServiceByInterface<EldeVia.Name.INameService> ());
							os = weakNameService.Target as EldeVia.Name.INameService;
						}
						if (os != null) {
							// A non-null list from the service, even an empty one, ends the
							// lookup. Only a null result falls back to a scene search.
							namedObjects = os.GetByName (named);
							if (namedObjects != null) {
								res.AddRange (namedObjects);
								break;
							}
						}
					}
					// GameObject.Find returns at most one active object, whereas the service can
					// return several.
					GameObject namedObject = GameObject.Find(named);
					if (namedObject == null) {	// Fallback in case they forgot the (Clone)
						namedObject = GameObject.Find(named + "(Clone)");
					}
					if (namedObject != null) {
						namedObjects = new List<GameObject> {namedObject};
					}
					if (namedObjects != null) {
                        res.AddRange(namedObjects);
                    }
                    break;
				case CATargetType.Tagged:
					Conductor c2 = Conductor.GetConductor ();
					EldeVia.Name.INameService os2 = null;
					List<GameObject> taggedObjects = null;
					if (c2 != null) {
						if (null == weakNameService || null == (os2 = weakNameService.Target as EldeVia.Name.INameService)) {
							weakNameService = new System.WeakReference (c2.GetLocalServiceByInterface<EldeVia.Name.INameService> ());
							os2 = weakNameService.Target as EldeVia.Name.INameService;
						}
						if (os2 != null) {
							taggedObjects = os2.GetByTag (named);
							if (taggedObjects != null) {
								res.AddRange (taggedObjects);
								break;
							}
						}
					}
					// The scene fallback collects all active objects carrying the tag.
					taggedObjects = new List<GameObject>(GameObject.FindGameObjectsWithTag(named));
					if (taggedObjects != null) {
                        res.AddRange(taggedObjects);
                    }
                    break;
				case CATargetType.Player:
					Conductor c3 = Conductor.GetConductor ();
					EldeVia.Name.INameService os3 = null;
					GameObject player = null;
					if (c3 != null) {
						if (null == weakNameService || null == (os3 = weakNameService.Target as EldeVia.Name.INameService)) {
							weakNameService = new System.WeakReference (c3.GetLocalServiceByInterface<EldeVia.Name.INameService> ());
							os3 = weakNameService.Target as EldeVia.Name.INameService;
						}
						if (os3 != null) {
							// A tag match wins over a name match, both with the service and in the
							// scene fallback below.
							player = os3.FirstByTag (PLAYER);
							if (player == null) {
								player = os3.FirstByName (PLAYER);
							}
							if (player != null) {
								res.Add (player);
								break;
							}
						}
					}
					player = GameObject.FindGameObjectWithTag (PLAYER);
					if (player == null) {
						player = GameObject.Find (PLAYER);
					}
					if (player != null) {
						res.Add (player);
					}
                    break;
                case CATargetType.Local:
                    // A missing key yields no targets. A value that is neither a single GameObject
                    // nor a list also adds nothing.
                    if (context.scope.ContainsKey(referenceName)) {
                        ICATValue temp = context.scope[referenceName] as ICATValue;
                        ICATValue<GameObject> tempSingle = temp as ICATValue<GameObject>;
                        if (tempSingle != null) {
                            if (tempSingle.GetValue(context) != null) {
                                res.Add(tempSingle.GetValue(context));
                            }
                        } else {
                            ICATValue<List<GameObject>> tempList = temp as ICATValue<List<GameObject>>;
                            if (tempList != null) {
                                res.AddRange(tempList.GetValue(context));
                            }
                        }
                    }
                    break;
                case CATargetType.Global:
                    {
                        // Global values are read by indexer without a key check, then follow the
                        // same single-or-list rule as Local.
                        ICATValue temp = ValueHolder.Globals[referenceName] as ICATValue;
                        ICATValue<GameObject> tempSingle = temp as ICATValue<GameObject>;
                        if (tempSingle != null) {
                            if (tempSingle.GetValue(context) != null) {
                                res.Add(tempSingle.GetValue(context));
                            }
                        } else {
                            ICATValue<List<GameObject>> tempList = temp as ICATValue<List<GameObject>>;
                            if (tempList != null) {
                                res.AddRange(tempList.GetValue(context));
                            }
                        }
                    }
                    break;
            }

            if (!string.IsNullOrEmpty(path)) {
                List<GameObject> toRemove = new List<GameObject>();
                List<GameObject> toAdd = new List<GameObject>();

                string actualPath = path;

                // Strips the wildcard so Transform.Find gets a plain path. The second Replace also
                // removes any other * in the path.
                if (path.EndsWith("*")) {
                    actualPath = actualPath.Replace("/*", string.Empty);
                    actualPath = actualPath.Replace("*", string.Empty);
                }

                for (int i = 0; i < res.Count; i++) {
                    // A bare * needs no Find and swaps each object for its direct children.
                    if (path == "*") {
                        toRemove.Add(res[i]);
                        for (int c = 0; c < res[i].transform.childCount; c++) {
                            toAdd.Add(res[i].transform.GetChild(c).gameObject);
                        }
                        continue;
                    }
                    Transform current = res[i].transform.Find(actualPath);
                    // Objects that lack the path are dropped, not kept.
                    if (current == null) {
                        toRemove.Add(res[i]);
                        continue;
                    }

                    // A path ending in * without a slash skips this branch and is handled by the
                    // sibling branch below, using the stripped path.
                    if (path.EndsWith("/*")) {
                        toRemove.Add(res[i]);
                        for (int c = 0; c < current.childCount; c++) {
                            toAdd.Add(current.GetChild(c).gameObject);
                        }
                    } else if (current.parent != null) {
                        toRemove.Add(res[i]);
                        for (int c = 0; c < current.parent.childCount; c++) {
                            if (current.parent.GetChild(c).name == current.name) {
                                toAdd.Add(current.parent.GetChild(c).gameObject);
                            }
                        }
                    } else {
                        // A found transform with no parent replaces the entry in place.
                        res[i] = current.gameObject;
                    }                   
                }

                // Removals and additions are applied after the loop so indices stay valid while
                // iterating. Each Remove drops the first equal entry.
                for (int i = 0; i < toRemove.Count; i++) {
                    res.Remove(toRemove[i]);
                }
                res.AddRange(toAdd);
            }

            // Binding stage. Each object is swapped for the GameObject its DataBindBase reports.
            // Objects with no DataBindBase, or with a null binding, are dropped.
            if (useBinding) {
                List<GameObject> toRemove = new List<GameObject>();
               
                for (int i = 0; i < res.Count; i++) {
                    DataBindBase found = res[i].GetComponent<DataBindBase>();
                    if (found != null) {
                        GameObject bindTo = found.Binding;
                        if (bindTo != null) {
                            res[i] = bindTo;
                        } else {
                            toRemove.Add(res[i]);
                        }   
                    } else {
                        toRemove.Add(res[i]);
                    }
                }


                for (int i = 0; i < toRemove.Count; i++) {
                    res.Remove(toRemove[i]);
                }
            }

            // Reference stage. It is skipped for Local and Global, whose referenceName was already
            // used as the lookup key. Objects that resolve to nothing drop out, because a fresh
            // list replaces res.
            if (!string.IsNullOrEmpty(referenceName) && type != CATargetType.Global && type != CATargetType.Local) {
                List<GameObject> nextRes = new List<GameObject>();
                for (int i = 0; i < res.Count; i++) {
                    AddReferenceFromGameObject(context, res[i], nextRes);
                }
                res = nextRes;
            }

            return res;
        }

        /// <summary>
        /// Appends to res what go's referenceName points at. It tries the ValueHolder variable
        /// first, then a public field or property of that name on the object's components.
        /// </summary>
        private void AddReferenceFromGameObject(CATContext context, GameObject go, List<GameObject> res)
        {
            if (go != null) {
                bool found = false;
                ValueHolder holder = go.GetComponent<ValueHolder>();
                // A variable that is missing, holds a null GameObject, or holds some other type
                // leaves found false, so reflection is tried next.
                if (holder != null) {
                    ICATValue var = holder[referenceName];
                    if (var != null) {
                        ICATValue<GameObject> svar = var as ICATValue<GameObject>;
                        if (svar != null) {
                            GameObject val = svar.GetValue(context);
                            if (val != null) {
                                res.Add(val);
                                found = true;
                            }
                        } else {
                            ICATValue<List<GameObject>> lvar = var as ICATValue<List<GameObject>>;
                            if (lvar != null) {
                                res.AddRange(lvar.GetValue(context));
                                found = true;
                            }
                        }
                    }
                }

                if (!found) {
                    // Every component with a matching member contributes, so two components
                    // exposing the same name both add their values.
                    Component[] components = go.GetComponents<Component>();
                    foreach (Component comp in components) {
                        System.Type type = comp.GetType();

                        // GetMember can return methods or other member kinds. Only a field of that
                        // name, or else a property, is read; anything else is skipped.
                        foreach(System.Reflection.MemberInfo mi in type.GetMember(referenceName)) {
                            MemberInfo field = type.GetField(referenceName);
                            if (field == null) {
                                field = type.GetProperty(referenceName);

                            }
                            if (field == null) {
                                continue;
                            }
                            object value = null;
                            if (field is FieldInfo) {
                                value = (field as FieldInfo).GetValue(comp);
                            } else {
                                value = (field as PropertyInfo).GetValue(comp, null);
                            }
                            
                            // Created lazily here, since only the reflection path binds.
                            if (dataBindings == null) {
                                dataBindings = new List<DataBindingEvents>();
                            }

                            // A GameObject, a list or a Component's GameObject is added to res. In
                            // each of these cases, and for a null value, go gets a
                            // DataBindingEvents bound to comp and referenceName at
                            // bindingCheckFrequency. A value of any other type adds nothing and
                            // binds nothing.
                            if (value is GameObject) {
                                res.Add(value as GameObject);
                                DataBindingEvents bind = go.GetOrAddComponent<DataBindingEvents>();
                                // A DataBindingEvents already bound by this target is not bound
                                // again. A second matching component on the same object therefore
                                // keeps the first binding.
                                if (dataBindings.Contains(bind) == false) {
                                    bind.BindData(comp, referenceName, bindingCheckFrequency);
                                    dataBindings.Add(bind);
                                }

                            } else if (value is List<GameObject>) {
                                res.AddRange(value as List<GameObject>);
                                DataBindingEvents bind = go.GetOrAddComponent<DataBindingEvents>();
                                if (dataBindings.Contains(bind) == false) {
                                    bind.BindData(comp, referenceName, bindingCheckFrequency);
                                    dataBindings.Add(bind);
                                }
                            } else if (value is Component) {
                                res.Add((value as Component).gameObject);
                                DataBindingEvents bind = go.GetOrAddComponent<DataBindingEvents>();
                                if (dataBindings.Contains(bind) == false) {
                                    bind.BindData(comp, referenceName, bindingCheckFrequency);
                                    dataBindings.Add(bind);
                                }
                            } else if (value == null) {
                                // A member that is currently null still gets bound, even though it
                                // adds no target.
                                DataBindingEvents bind = go.GetOrAddComponent<DataBindingEvents>();
                                if (dataBindings.Contains(bind) == false) {
                                    bind.BindData(comp, referenceName, bindingCheckFrequency);
                                    dataBindings.Add(bind);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the targets once, then calls fn on each in list order.
        /// </summary>
        public void WithTargets(CATContext context, System.Action<GameObject> fn)
        {
            List<GameObject> objs = GetTargets(context);
            for (int i = 0; i < objs.Count; i++) {
                fn(objs[i]);
            }
        }

        /// <summary>
        /// Builds the whole list and returns its first entry, or null when nothing resolved.
        /// </summary>
        public GameObject First(CATContext context)
        {
            List<GameObject> objs = GetTargets(context);
            if (objs.Count == 0) {
                return null;
            }

            return objs[0];
        }

        /// <summary>
        /// Only Tagged and Named require a name; the other types are not checked here.
        /// </summary>
        public virtual List<ValidationResult> Validate()
        {
            List<ValidationResult> results = new List<ValidationResult>();

            switch (type) {
                case CATargetType.Tagged:
                case CATargetType.Named:
                    if (string.IsNullOrEmpty(named)) {
                        results.Add(ValidationResult.Error(null, "CATarget", "Name must not be empty."));
                    }
                    break;
            }
            return results;
        }
    }
}
