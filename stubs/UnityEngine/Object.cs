// Stand-in for Unity's Object: names, ids, Instantiate (deep copy), Destroy, Find (engine not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    static int theNextId;
    internal int theId = ++theNextId;
    internal bool theIsDestroyed;
    string theName = "";

    public virtual string name { get { return theName; } set { theName = value; } }
    public int GetInstanceID() { return theId; }
    public override string ToString() { return name + " (" + GetType().FullName + ")"; }
    public override bool Equals(object other) { return ReferenceEquals(this, other); }
    public override int GetHashCode() { return theId; }

    static bool IsNull(Object o) { return (object)o == null || o.theIsDestroyed; }
    public static bool operator ==(Object a, Object b)
    {
        bool an = IsNull(a), bn = IsNull(b);
        return an || bn ? an && bn : ReferenceEquals(a, b);
    }
    public static bool operator !=(Object a, Object b) { return !(a == b); }
    public static implicit operator bool(Object o) { return !IsNull(o); }

    // --- Instantiate
    public static Object Instantiate(Object original) { return Clone(original, null, false, null, null); }
    public static Object Instantiate(Object original, Transform parent) { return Clone(original, parent, false, null, null); }
    public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Clone(original, parent, instantiateInWorldSpace, null, null); }
    public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, null, true, position, rotation); }
    public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Clone(original, parent, true, position, rotation); }
    public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, false, null, null); }
    public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent, false, null, null); }
    public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Clone(original, parent, worldPositionStays, null, null); }
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Clone(original, null, true, position, rotation); }
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Clone(original, parent, true, position, rotation); }

    static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
    {
        if (IsNull(original))
            throw new ArgumentException("The Object you want to instantiate is null.");
        GameObject source = original as GameObject ?? (original as Component)?.gameObject;
        if (source == null)
        {
            Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, new Dictionary<Object, Object>());
            copy.name = original.name + "(Clone)";
            return copy;
        }
        var map = new Dictionary<Object, Object>();
        GameObject root = CopyHierarchy(source, map);
        foreach (var pair in map)
        {
            if (pair.Key is Component && !(pair.Key is Transform))
                CopyFields(pair.Key, pair.Value, map);
        }
        root.name = source.name + "(Clone)";
        Transform t = root.transform;
        if (position.HasValue)
        {
            t.theLocalRotation = rotation.Value;
            t.SetParentRaw(parent);
            t.position = position.Value;
        }
        else if (parent != null && worldStays)
        {
            Vector3 world = source.transform.position;
            t.SetParentRaw(parent);
            t.position = world;
        }
        else
            t.SetParentRaw(parent);
        foreach (Object o in map.Values)
        {
            if (o is GameObject go)
            {
                go.theIsTemplate = false;
                Player.theObjects.Add(go);
            }
        }
        if (root.activeInHierarchy)
            Player.Activate(root);
        return map[original];
    }

    static GameObject CopyHierarchy(GameObject src, Dictionary<Object, Object> map)
    {
        GameObject go = new GameObject(src.name, src.transform is RectTransform, true);
        map[src] = go;
        go.theActiveSelf = src.theActiveSelf;
        go.tag = src.tag;
        go.layer = src.layer;
        src.transform.CopyTo(go.transform);
        map[src.transform] = go.transform;
        foreach (Component c in src.theComponents)
        {
            if (c is Transform || c.theIsDestroyed)
                continue;
            Component copy = go.AddRaw(c.GetType());
            map[c] = copy;
            if (c is Behaviour b)
                ((Behaviour)copy).theEnabled = b.theEnabled;
        }
        foreach (Transform child in src.transform.theChildren)
        {
            GameObject cc = CopyHierarchy(child.gameObject, map);
            cc.transform.theParent = go.transform;
            go.transform.theChildren.Add(cc.transform);
        }
        return go;
    }

    static readonly Type[] theCoreTypes = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(RectTransform) };

    internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
    {
        for (Type t = from.GetType(); t != null && Array.IndexOf(theCoreTypes, t) < 0; t = t.BaseType)
        {
            // Copies every instance field, private and [NonSerialized] ones included, except
            // readonly fields of reference types other than string. Unity's Instantiate copies
            // only serialized fields and leaves the rest as field initializers and the constructor
            // set them.
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.IsInitOnly && !f.FieldType.IsValueType && f.FieldType != typeof(string))
                    continue;
                object v = f.GetValue(from);
                if (CopyValue(f.FieldType, v, map, out object result))
                    f.SetValue(to, result);
            }
        }
    }

    // Unity's copy rules: engine objects remapped, plain values copied, lists/arrays and serializable
    // classes copied by value, events fresh (their editor calls remapped), anything else left as the new object's constructor made it.
    static bool CopyValue(Type type, object v, Dictionary<Object, Object> map, out object result)
    {
        result = v;
        if (v == null || type.IsValueType || v is string)
            return v != null || !type.IsValueType;
        if (v is Object o)
        {
            result = map.TryGetValue(o, out Object m) ? m : o;
            return true;
        }
        if (v is Events.UnityEventBase)
        {
            result = Activator.CreateInstance(v.GetType());
            foreach (var c in ((Events.UnityEventBase)v).thePersistent)
                ((Events.UnityEventBase)result).thePersistent.Add(((GameObject)(map.TryGetValue(c.target, out Object t) ? t : c.target), c.method, c.arg is Object ao && map.TryGetValue(ao, out Object g) ? g : c.arg));
            return true;
        }
        if (v is Array a)
        {
            Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
            for (int i = 0; i < a.Length; i++)
            {
                CopyValue(a.GetType().GetElementType(), a.GetValue(i), map, out object e);
                copy.SetValue(e, i);
            }
            result = copy;
            return true;
        }
        Type vt = v.GetType();
        if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
        {
            IList list = (IList)Activator.CreateInstance(vt);
            foreach (object e in (IList)v)
            {
                CopyValue(vt.GetGenericArguments()[0], e, map, out object c);
                list.Add(c);
            }
            result = list;
            return true;
        }
        if (vt.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(vt) && vt.Namespace?.StartsWith("System") != true && vt.GetConstructor(Type.EmptyTypes) != null)
        {
            result = Activator.CreateInstance(vt);
            CopyFields(v, result, map);
            return true;
        }
        return false;
    }

    // --- Destroy
    public static void Destroy(Object obj) { Destroy(obj, 0f); }
    public static void Destroy(Object obj, float t)
    {
        if (!IsNull(obj))
            Player.theDestroyQueue.Add((obj, Time.time + t));
    }
    public static void DestroyImmediate(Object obj) { Player.DestroyNow(obj); }
    /// <summary>
    /// Does nothing here, whereas in Unity it keeps the object alive when a new scene loads.
    /// </summary>
    public static void DontDestroyOnLoad(Object target) { }

    // --- Find
    public static Object FindObjectOfType(Type type) { return FindAll(type).FirstOrDefault(); }
    public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
    public static Object[] FindObjectsOfType(Type type)
    {
        List<Object> all = FindAll(type).ToList();
        Array result = Array.CreateInstance(type, all.Count);
        for (int i = 0; i < all.Count; i++)
            result.SetValue(all[i], i);
        return (Object[])result;
    }
    public static T[] FindObjectsOfType<T>() where T : Object { return FindAll(typeof(T)).Cast<T>().ToArray(); }

    static IEnumerable<Object> FindAll(Type type)
    {
        foreach (GameObject go in Player.theObjects.ToList())
        {
            if (!go.activeInHierarchy)
                continue;
            if (type.IsInstanceOfType(go))
                yield return go;
            foreach (Component c in go.theComponents)
            {
                if (!c.theIsDestroyed && type.IsInstanceOfType(c))
                    yield return c;
            }
        }
    }
}
