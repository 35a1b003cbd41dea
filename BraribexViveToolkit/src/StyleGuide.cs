/*
 * A MonoBehaviour laying out common patterns: inspector-serialized private fields, a lazily cached
 * component lookup, a UnityEvent exposed through a read-only property and a C# event. Each time it
 * is enabled it logs a warning and switches itself off, so Update stops being called.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Braribex.ViveToolkit
{
  [DisallowMultipleComponent]
  [RequireComponent(typeof(Component))]
  public class StyleGuide : MonoBehaviour
  {
    [Header("Header")]
    [Tooltip("Tool tip")]
    [SerializeField]
    private GameObject go;

    private Component _comp;

    [Space]
    [SerializeField]
    private UnityEvent _onEvent = new UnityEvent();

    /// <summary>
    /// A concrete [Serializable] subclass is needed for Unity to show an int-argument event in the
    /// inspector.
    /// </summary>
    [Serializable]
    public class CustomUnityEvent : UnityEvent<int>
    {
    }

    public delegate void OnEventCallback();
    public event OnEventCallback onEventCallback;

    public UnityEvent onEvent
    {
      get
      {
        return _onEvent;
      }
    }

    private Component comp
    {
      get
      {
        // Unity's == treats a destroyed component as null, so the lookup runs again after
        // destruction.
        if (_comp == null)
        {
          _comp = GetComponent<Component>();
        }
        return _comp;
      }
    }

    private void Log()
    {
      if (UnityEngine.Debug.isDebugBuild)
      {
        UnityEngine.Debug.Log("This is a debug build!");
      }
    }

    void Awake()
    {
    }

    void Start()
    {
    }

    void Update()
    {
    }

    void OnEnable()
    {
      Debug.LogWarning("Video Surface not attached", this);
      this.enabled = false;
    }

    void OnDisable()
    {
    }

    void OnValidate()
    {
    }
  }
}
