// Stand-in for the game's networking: a ZNetView per networked object with its ZDO, a key-value store.
// There is only one peer here, so every view is owned locally and an RPC runs at once on this owner.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ZDO
{
    private readonly Dictionary<string, object> _values = new();
    public void Set(string name, object value) => _values[name] = value;
    private T Get<T>(string name, T defaultValue) => _values.TryGetValue(name, out object v) && v is T t ? t : defaultValue;
    public float GetFloat(string name, float defaultValue = 0f) => Get(name, defaultValue);
    public int GetInt(string name, int defaultValue = 0) => Get(name, defaultValue);
    public bool GetBool(string name, bool defaultValue = false) => Get(name, defaultValue);
    public string GetString(string name, string defaultValue = "") => Get(name, defaultValue);
}

public class ZNetView : MonoBehaviour
{
    public const long LocalPeer = 1L;
    private ZDO _zdo;
    private readonly Dictionary<string, Delegate> _rpcs = new();

    private void Awake() => _zdo = new ZDO();
    public ZDO GetZDO() => _zdo;
    public bool IsValid() => _zdo != null;
    public bool IsOwner() => IsValid();

    public void Register(string name, Action<long> f) => _rpcs[name] = f;
    public void Register<T>(string name, Action<long, T> f) => _rpcs[name] = f;
    public void InvokeRPC(string method, params object[] parameters)
    {
        if (_rpcs.TryGetValue(method, out Delegate f))
            f.DynamicInvoke(parameters.Prepend(LocalPeer).ToArray());
    }
}
