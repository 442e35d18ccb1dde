/*
 * Holds optional display hints for a configuration setting; every field is nullable or a reference
 * type, so null means that hint is not set. No member has behaviour of its own.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using LocalizationManager;
using UnityEngine;

internal sealed class ConfigurationManagerAttributes
{
    public bool? ShowRangeAsPercent;
    public Action<ConfigEntryBase> CustomDrawer;
    public bool? Browsable;
    public string Category;
    public object DefaultValue;
    public bool? HideDefaultButton;
    public bool? HideSettingName;
    public string Description;
    public string DispName;
    public int? Order;
    public bool? ReadOnly;
    public bool? IsAdvanced;
    public Func<object, string> ObjToStr;
    public Func<string, object> StrToObj;
}
