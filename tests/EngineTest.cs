/*
 * Base for tests of the engine stubs. It sets up the screen and a root canvas, and after each test
 * it clears the static scene, gizmo lines and player prefs so tests don't see each other's state.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The stand-in engine's state is static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class EngineTest : IDisposable
{
    /// <summary>
    /// Screen is set before the canvas is added because the root canvas sizes itself from it when
    /// enabled.
    /// </summary>
    protected static Canvas NewCanvas(int width, int height, Rect safeArea)
    {
        (Screen.width, Screen.height, Screen.safeArea) = (width, height, safeArea);
        return new GameObject("Canvas").AddComponent<Canvas>();
    }

    protected static void Stretch(RectTransform rt)
    {
        (rt.anchorMin, rt.anchorMax, rt.sizeDelta) = (Vector2.zero, Vector2.one, Vector2.zero);
    }

    public virtual void Dispose()
    {
        foreach (var root in Object.FindObjectsOfType<Transform>().Where(t => t.parent == null))
        {
            Object.Destroy(root.gameObject);
        }
        Gizmos.lines.Clear();
        PlayerPrefs.DeleteAll();
    }
}
