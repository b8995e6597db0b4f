// The engine's part for the example and the tests: it builds objects as a scene load would.
using System;
using System.Reflection;
using UnityEngine;

public static class Host
{
    /// <summary>
    /// Creates an object under parent with component T, places its rect, sets its serialized
    /// fields as the inspector would, then activates it, which sends OnEnable.
    /// </summary>
    public static T Add<T>(string name, Transform parent, Action<RectTransform> place = null, params (string field, object value)[] fields) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.SetParent(parent);
        var component = go.AddComponent<T>();
        if (place != null)
        {
            place((RectTransform)go.transform);
        }
        foreach (var (field, value) in fields)
        {
            Set(component, field, value);
        }
        go.SetActive(true);
        return component;
    }

    public static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }

    public static object Get(object target, string field)
    {
        return target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
    }
}
