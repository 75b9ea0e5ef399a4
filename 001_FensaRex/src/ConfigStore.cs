/*
 * Keeps the program's per-user settings in memory and mirrors them to one registry key under
 * HKEY_CURRENT_USER. The static constructor registers each setting in one of four typed lists and
 * loads it from the registry. When stored text does not parse, it falls back to the declared
 * default and calls Save so those fallbacks are written back. Each public property reads the
 * in-memory current value. Each setter stores the new value and calls Save, which writes every
 * entry flagged as changed and then treats the written value as the new original. A shared
 * read-only flag, toggled by BeginReadOnly and EndReadOnly, makes setters and Save do nothing.
 */
using System;
using Microsoft.Win32;
using System.Windows;
using System.Collections.Generic;

namespace FensaRex
{
    /// <summary>
    /// Being static, the class runs its static constructor, and so loads the registry, before any
    /// member is first used. Every property setter feeds into the same Save pass over all four
    /// lists.
    /// </summary>
    public static class ConfigStore
    {
        // The scan program and ScanWIA read and write the scanner settings under this key too.
        const string REGPATH = DAL.Consts.REGPATH;

        /// <summary>
        /// While true, property setters drop the assigned value and Save returns without touching
        /// the registry. It is a plain flag, not a counter, so nested BeginReadOnly/EndReadOnly
        /// pairs do not stack: the first EndReadOnly clears it.
        /// </summary>
        private static bool _ReadOnly = false;
        /// <summary>
        /// Every setting must be added to exactly one of these lists in the static constructor. A
        /// value object that is declared but not added is never loaded or saved, and its AktValue
        /// stays at the type default (0, false or null) rather than the default passed to its
        /// constructor.
        /// </summary>
        static List<ConfigValue> lstConfigValues = new List<ConfigValue>();
        static List<ConfigValueBool> lstConfigValueBools = new List<ConfigValueBool>();
        static List<ConfigValueString> lstConfigValueStrings = new List<ConfigValueString>();
        static List<ConfigValueIntNullable> lstConfigValuesIntNullable = new List<ConfigValueIntNullable>();

        /// <summary>
        /// Each entry pairs a registry value name with the default used when that value is missing
        /// or unparsable. The name string is the registry value name, so changing it means the
        /// previously stored value is no longer read.
        /// </summary>
        private static ConfigValue _Left = new ConfigValue("Left", 0);
        private static ConfigValueBool _IsMaximized = new ConfigValueBool("IsMaximized", true);
        private static ConfigValue _Top = new ConfigValue("Top", 0);
        private static ConfigValue _Width = new ConfigValue("Width", 1024);
        private static ConfigValue _Height = new ConfigValue("Height", 740);

        private static ConfigValue _Zoom = new ConfigValue("Zoom", 100);
        private static ConfigValue _ListenZoomBestandsliste = new ConfigValue("ListenZoomBestandsliste", 100);
        private static ConfigValue _ListenZoomJournal = new ConfigValue("ListenZoomJournal", 100);
        private static ConfigValue _ListenZoomLieferantenkonto = new ConfigValue("ListenZoomLieferantenkonto", 100);
        private static ConfigValue _ListenZoomKundenkonto = new ConfigValue("ListenZoomKundenkonto", 100);
        private static ConfigValue _ListenZoomSuchtmittelkonto = new ConfigValue("ListenZoomSuchtmittelkonto", 100);
        private static ConfigValue _ListenZoomDeckblatt = new ConfigValue("ListenZoomDeckblatt", 100);
        private static ConfigValue _LBZoom = new ConfigValue("LBZoom", 100);
        private static ConfigValue _KBZoom = new ConfigValue("KBZoom", 100);
        private static ConfigValue _EBZoom = new ConfigValue("EBZoom", 100);

        private static ConfigValue _ListenLeftBestandsliste = new ConfigValue("ListenLeftBestandsliste", 0);
        private static ConfigValue _ListenLeftJournal = new ConfigValue("ListenLeftJournal", 0);
        private static ConfigValue _ListenLeftLieferantenkonto = new ConfigValue("ListenLeftLieferantenkonto", 0);
        private static ConfigValue _ListenLeftKundenkonto = new ConfigValue("ListenLeftKundenkonto", 0);
        private static ConfigValue _ListenLeftSuchtmittelkonto = new ConfigValue("ListenLeftSuchtmittelkonto", 0);
        private static ConfigValue _ListenLeftDeckblatt = new ConfigValue("ListenLeftDeckblatt", 0);
        private static ConfigValue _KBLeft = new ConfigValue("KBLeft", 0);
        private static ConfigValue _LBLeft = new ConfigValue("LBLeft", 0);
        private static ConfigValue _EBLeft = new ConfigValue("EBLeft", 0);

        private static ConfigValue _ListenTopBestandsliste = new ConfigValue("ListenTopBestandsliste", 0);
        private static ConfigValue _ListenTopJournal = new ConfigValue("ListenTopJournal", 0);
        private static ConfigValue _ListenTopLieferantenkonto = new ConfigValue("ListenTopLieferantenkonto", 0);
        private static ConfigValue _ListenTopKundenkonto = new ConfigValue("ListenTopKundenkonto", 0);
        private static ConfigValue _ListenTopSuchtmittelkonto = new ConfigValue("ListenTopSuchtmittelkonto", 0);
        private static ConfigValue _ListenTopDeckblatt = new ConfigValue("ListenTopDeckblatt", 0);
        private static ConfigValue _LBTop = new ConfigValue("LBTop", 0);
        private static ConfigValue _KBTop = new ConfigValue("KBTop", 0);
        private static ConfigValue _EBTop = new ConfigValue("EBTop", 0);

        /// <summary>
        /// A null default stands for "nothing stored": while AktValue is null, Save deletes the
        /// registry value instead of writing one.
        /// </summary>
        private static ConfigValueIntNullable _DocumentHandlingSelect = new ConfigValueIntNullable("DocumentHandlingSelect", null);
        private static ConfigValueString _DefaultPrinter = new ConfigValueString("DefaultPrinter", "");
        private static ConfigValueString _DefaultScanner = new ConfigValueString("DefaultScanner", "");
        private static ConfigValueString _DefaultScannerName = new ConfigValueString("DefaultScannerName", "");

        /// <summary>
        /// ResetHelligkeitsOffset returns these three to the defaults given here: 100, 0 and -70.
        /// </summary>
        private static ConfigValue _HelligkeitOffsetLight = new ConfigValue("HelligkeitOffsetLight", 100);
        private static ConfigValue _HelligkeitOffset = new ConfigValue("HelligkeitOffset", 0);
        private static ConfigValue _HelligkeitOffsetDark = new ConfigValue("HelligkeitOffsetDark", -70);

        /// <summary>
        /// Registration must come before loading, because each load loop walks the lists filled
        /// here. After loading, the flagged fallbacks are persisted by the Save at the end.
        /// </summary>
        static ConfigStore()
        {
            lstConfigValueBools.Add(_IsMaximized);

            lstConfigValues.Add(_Left);
            lstConfigValues.Add(_Top);
            lstConfigValues.Add(_Width);
            lstConfigValues.Add(_Height);

            lstConfigValues.Add(_Zoom);
            lstConfigValues.Add(_ListenZoomBestandsliste);
            lstConfigValues.Add(_ListenZoomJournal);
            lstConfigValues.Add(_ListenZoomLieferantenkonto);
            lstConfigValues.Add(_ListenZoomKundenkonto);
            lstConfigValues.Add(_ListenZoomSuchtmittelkonto);
            lstConfigValues.Add(_ListenZoomDeckblatt);

            lstConfigValues.Add(_LBZoom);
            lstConfigValues.Add(_KBZoom);
            lstConfigValues.Add(_EBZoom);

            lstConfigValues.Add(_ListenLeftBestandsliste);
            lstConfigValues.Add(_ListenLeftJournal);
            lstConfigValues.Add(_ListenLeftLieferantenkonto);
            lstConfigValues.Add(_ListenLeftKundenkonto);
            lstConfigValues.Add(_ListenLeftSuchtmittelkonto);
            lstConfigValues.Add(_ListenLeftDeckblatt);
            lstConfigValues.Add(_KBLeft);
            lstConfigValues.Add(_LBLeft);
            lstConfigValues.Add(_EBLeft);

            lstConfigValues.Add(_ListenTopBestandsliste);
            lstConfigValues.Add(_ListenTopJournal);
            lstConfigValues.Add(_ListenTopLieferantenkonto);
            lstConfigValues.Add(_ListenTopKundenkonto);
            lstConfigValues.Add(_ListenTopSuchtmittelkonto);
            lstConfigValues.Add(_ListenTopDeckblatt);
            lstConfigValues.Add(_LBTop);
            lstConfigValues.Add(_KBTop);
            lstConfigValues.Add(_EBTop);

            lstConfigValues.Add(_HelligkeitOffsetLight);
            lstConfigValues.Add(_HelligkeitOffset);
            lstConfigValues.Add(_HelligkeitOffsetDark);

            lstConfigValueStrings.Add(_DefaultPrinter);
            lstConfigValueStrings.Add(_DefaultScanner);
            lstConfigValueStrings.Add(_DefaultScannerName);

            lstConfigValuesIntNullable.Add(_DocumentHandlingSelect);

            // CreateSubKey opens the key or creates it if absent, so on a fresh profile every
            // GetValue below returns the default it is passed.
            RegistryKey regKey = Registry.CurrentUser.CreateSubKey(REGPATH, RegistryKeyPermissionCheck.ReadWriteSubTree);

            _ReadOnly = true;

            foreach (var el in lstConfigValues)
            {
                int v = 0;
                // Right-to-left assignment sets OrigValue first, so the AktValue setter sees an
                // equal value and leaves Changed false. A missing value returns the default
                // object, whose text parses back to the default. A stored value whose text is not
                // an integer, for example "abc", fails the parse.
                if (Int32.TryParse(regKey.GetValue(el.Name, el.OrigValue).ToString(), out v))
                {
                    el.AktValue = el.OrigValue = v;
                }
                else
                {
                    // Unparsable text falls back to the default and is flagged, so the Save at the
                    // end of the constructor overwrites the bad stored value with the default.
                    el.AktValue = el.OrigValue;
                    el.Changed = true;
                }
            }

            foreach (var el in lstConfigValueBools)
            {
                bool v = false;
                // Boolean.TryParse accepts "True" and "False" in any letter case. Any other stored
                // text falls back to the default and is flagged for rewriting.
                if (Boolean.TryParse(regKey.GetValue(el.Name, el.OrigValue).ToString(), out v))
                {
                    el.AktValue = el.OrigValue = v;
                }
                else
                {
                    el.AktValue = el.OrigValue;
                    el.Changed = true;
                }
            }

            foreach (var el in lstConfigValueStrings)
            {
                // Any stored value is accepted as text, so strings never fall back and are never
                // flagged here. A non-string registry value is taken in its ToString form.
                string s = regKey.GetValue(el.Name, el.OrigValue).ToString();
                el.AktValue = el.OrigValue = s;
                el.Changed = false;
            }

            foreach (var el in lstConfigValuesIntNullable)
            {
                int v = 0;
                // With a null default, a missing value makes GetValue return null and the ?.
                // yields a null string, so TryParse fails and the else branch runs. AktValue stays
                // null, Changed becomes true, and the final Save calls DeleteValue, which
                // tolerates a missing value.
                if (Int32.TryParse(regKey.GetValue(el.Name, el.OrigValue)?.ToString(), out v))
                {
                    el.AktValue = el.OrigValue = v;
                }
                else
                {
                    el.AktValue = el.OrigValue;
                    el.Changed = true;
                }
            }
            // Lowered before Save so the flagged fallbacks are actually written; with the flag
            // still raised, Save would return at once.
            _ReadOnly = false;
            ConfigStore.Save();
        }

        /// <summary>
        /// Reloads one string setting straight from the registry, without checking _ReadOnly, so a
        /// value another program wrote under the same key becomes current. A name matching no
        /// string setting changes nothing.
        /// </summary>
        public static void RequeryString(string value)
        {
            foreach (var el in lstConfigValueStrings)
            {
                if (el.Name == value)
                {
                    RegistryKey regKey = Registry.CurrentUser.CreateSubKey(REGPATH);

                    // AktValue is set while OrigValue still holds the old text. If the reread text
                    // differs, Changed becomes true and stays true after OrigValue is updated, so
                    // the next Save writes the same reread text back.
                    el.AktValue = regKey.GetValue(el.Name, "").ToString();
                    el.OrigValue = regKey.GetValue(el.Name, "").ToString();
                }
            }
        }

        /// <summary>
        /// Suppresses all property writes and saves until EndReadOnly. Values assigned in between
        /// are dropped, not queued for later.
        /// </summary>
        public static void BeginReadOnly()
        {
            _ReadOnly = true;
        }

        /// <summary>
        /// Does not save by itself; anything flagged earlier is written by the next Save or
        /// property assignment.
        /// </summary>
        public static void EndReadOnly()
        {
            _ReadOnly = false;
        }

        /// <summary>
        /// Every property below follows this pattern: the getter returns the in-memory value, and
        /// the setter is ignored while read-only, otherwise it stores the value and saves at once.
        /// </summary>
        public static int Left
        {
            get { return _Left.AktValue; }
            set
            {
                if (_ReadOnly)
                    return;

                _Left.AktValue = value;
                // Save writes every flagged entry across all four lists, not just this one. One
                // assignment can therefore persist other changes made earlier, for example by
                // ResetHelligkeitsOffset.
                Save();
            }
        }

        public static bool IsMaximized
        {
            get { return _IsMaximized.AktValue; }
            set
            {
                if (_ReadOnly)
                    return;

                _IsMaximized.AktValue = value;
                Save();
            }
        }

        public static int Top
        {
            get { return _Top.AktValue; }
            set
            {
                if (_ReadOnly)
                    return;

                _Top.AktValue = value;
                Save();
            }
        }

        public static int Width
        {
            get { return _Width.AktValue; }
            set
            {
                if (_ReadOnly)
                    return;

                _Width.AktValue = value;
                Save();
            }
        }

        public static int Height
        {
            get { return _Height.AktValue; }
            set
            {
                if (_ReadOnly)
                    return;

                _Height.AktValue = value;
                Save();
            }
        }

        public static int Zoom
        {
            get { return _Zoom.AktValue; }
            set
            {
                if (_ReadOnly)
                    return;

                _Zoom.AktValue = value;
                Save();
            }
        }

        public static int ListenZoomBestandsliste
        {
            get { return _ListenZoomBestandsliste.AktValue; }
            set
            {
                if (_ReadOnly)
                    return;

                _ListenZoomBestandsliste.AktValue = value;
                Save();
            }
        }

        public static int ListenZoomJournal
        {
            get { return _ListenZoomJournal.AktValue; }
            set
            {
                if (_ReadOnly)
                    return;

                _ListenZoomJournal.AktValue = value;
                Save();
            }
        }

        public static int ListenZoomLieferantenkonto
        {
            get { return _ListenZoomLieferantenkonto.AktValue; }
            set
            {
                if (_ReadOnly)
                    return;

                _ListenZoomLieferantenkonto.AktValue = value;
                Save();
            }
        }

        public static int ListenZoomKundenkonto
        {
            get { return _ListenZoomKundenkonto.AktValue; }
            set
            {
                if (_ReadOnly)
                    return;

                _ListenZoomKundenkonto.AktValue = value;
                Save();
            }
        }

        public static int ListenZoomSuchtmittelkonto
        {
            get { return _ListenZoomSuchtmittelkonto.AktValue; }
            set
            {
                if (_ReadOnly)
                    return;

                _ListenZoomSuchtmittelkonto.AktValue = value;
                Save();
            }
        }

        public static int ListenZoomDeckblatt
        {
            get { return _ListenZoomDeckblatt.AktValue; }
            set
            {
                if (_ReadOnly)
                    return;

                _ListenZoomDeckblatt.AktValue = value;
                Save();
            }
        }

        public static int LBZoom
        {
            get { return _LBZoom.AktValue; }
            set
            {
                if (_ReadOnly)
                    return;

                _LBZoom.AktValue = value;
                Save();
            }
        }

        public static int KBZoom
        {
            get { return _KBZoom.AktValue; }
            set
            {
                if (_ReadOnly)
                    return;

                _KBZoom.AktValue = value;
                Save();
            }
        }

        public static int EBZoom
        {
            get { return _EBZoom.AktValue; }
            set
            {
                if (_ReadOnly)
                    return;

                _EBZoom.AktValue = value;
                Save();
            }
        }

        public static int ListenLeftBestandsliste
        {
            get { return _ListenLeftBestandsliste.AktValue; }
            set
            {
                if (_ReadOnly)
                    return;

                _ListenLeftBestandsliste.AktValue = value;
                Save();
            }
        }

        public static int ListenLeftJournal
        {
            get { return _ListenLeftJournal.AktValue; }
            set
            {
                if (_ReadOnly)
                    return;

                _ListenLeftJournal.AktValue = value;
                Save();
            }
        }

        public static int ListenLeftLieferantenkonto
        {
            get { return _ListenLeftLieferantenkonto.AktValue; }
            set
            {
                if (_ReadOnly)
                    return;

                _ListenLeftLieferantenkonto.AktValue = value;
                Save();
            }
        }

        public static int ListenLeftKundenkonto
        {
            get { return _ListenLeftKundenkonto.AktValue; }
            set
            {
                if (_ReadOnly)
                    return;

                _ListenLeftKundenkonto.AktValue = value;
                Save();
            }
        }

        public static int ListenLeftSuchtmittelkonto
        {
            get { return _ListenLeftSuchtmittelkonto.AktValue; }
            set
            {
                if (_ReadOnly)
                    return;

                _ListenLeftSuchtmittelkonto.AktValue = value;
                Save();
            }
        }

        public static int ListenLeftDeckblatt
        {
            get { return _ListenLeftDeckblatt.AktValue; }
            set
            {
                if (_ReadOnly)
                    return;

                _ListenLeftDeckblatt.AktValue = value;
                Save();
            }
        }

        public static int KBLeft
        {
            get { return _KBLeft.AktValue; }
            set
            {
                if (_ReadOnly)
                    return;

                _KBLeft.AktValue = value;
                Save();
            }
        }

        public static int LBLeft
        {
            get { return _LBLeft.AktValue; }
            set
            {
                if (_ReadOnly)
                    return;

                _LBLeft.AktValue = value;
                Save();
            }
        }

        public static int EBLeft
        {
            get { return _EBLeft.AktValue; }
            set
            {
                if (_ReadOnly)
                    return;

                _EBLeft.AktValue = value;
                Save();
            }
        }

        public static int ListenTopBestandsliste
        {
            get { return _ListenTopBestandsliste.AktValue; }
            set
            {
                if (_ReadOnly)
                    return;

                _ListenTopBestandsliste.AktValue = value;
                Save();
            }
        }

        public static int ListenTopJournal
        {
            get { return _ListenTopJournal.AktValue; }
            set
            {
                if (_ReadOnly)
                    return;

                _ListenTopJournal.AktValue = value;
                Save();
            }
        }

        public static int ListenTopLieferantenkonto
        {
            get { return _ListenTopLieferantenkonto.AktValue; }
            set
            {
                if (_ReadOnly)
                    return;

                _ListenTopLieferantenkonto.AktValue = value;
                Save();
            }
        }

        public static int ListenTopKundenkonto
        {
            get { return _ListenTopKundenkonto.AktValue; }
            set
            {
                if (_ReadOnly)
                    return;

                _ListenTopKundenkonto.AktValue = value;
                Save();
            }
        }

        public static int ListenTopSuchtmittelkonto
        {
            get { return _ListenTopSuchtmittelkonto.AktValue; }
            set
            {
                if (_ReadOnly)
                    return;

                _ListenTopSuchtmittelkonto.AktValue = value;
                Save();
            }
        }

        public static int ListenTopDeckblatt
        {
            get { return _ListenTopDeckblatt.AktValue; }
            set
            {
                if (_ReadOnly)
                    return;

                _ListenTopDeckblatt.AktValue = value;
                Save();
            }
        }

        public static int LBTop
        {
            get { return _LBTop.AktValue; }
            set
            {
                if (_ReadOnly)
                    return;

                _LBTop.AktValue = value;
                Save();
            }
        }

        public static int KBTop
        {
            get { return _KBTop.AktValue; }
            set
            {
                if (_ReadOnly)
                    return;

                _KBTop.AktValue = value;
                Save();
            }
        }

        public static int EBTop
        {
            get { return _EBTop.AktValue; }
            set
            {
                if (_ReadOnly)
                    return;

                _EBTop.AktValue = value;
                Save();
            }
        }

        /// <summary>
        /// Assigning null removes the stored value on the next Save instead of writing an empty
        /// one, and after a restart the load yields null again.
        /// </summary>
        public static int? DocumentHandlingSelect
        {
            get { return _DocumentHandlingSelect.AktValue; }
            set
            {
                if (_ReadOnly)
                    return;

                _DocumentHandlingSelect.AktValue = value;
                Save();
            }
        }

        /// <summary>
        /// An empty string is both the default and what the load returns when nothing is stored, so
        /// callers cannot tell an unset printer from a deliberately blank one.
        /// </summary>
        public static string DefaultPrinter
        {
            get { return _DefaultPrinter.AktValue; }
            set
            {
                if (_ReadOnly)
                    return;

                _DefaultPrinter.AktValue = value;
                Save();
            }
        }

        public static string DefaultScanner
        {
            get { return _DefaultScanner.AktValue; }
            set
            {
                if (_ReadOnly)
                    return;

                _DefaultScanner.AktValue = value;
                Save();
            }
        }

        public static string DefaultScannerName
        {
            get { return _DefaultScannerName.AktValue; }
            set
            {
                if (_ReadOnly)
                    return;

                _DefaultScannerName.AktValue = value;
                Save();
            }
        }

        public static int HelligkeitOffsetLight
        {
            get { return _HelligkeitOffsetLight.AktValue; }
            set
            {
                if (_ReadOnly)
                    return;

                _HelligkeitOffsetLight.AktValue = value;
                Save();
            }
        }

        public static int HelligkeitOffset
        {
            get { return _HelligkeitOffset.AktValue; }
            set
            {
                if (_ReadOnly)
                    return;

                _HelligkeitOffset.AktValue = value;
                Save();
            }
        }

        public static int HelligkeitOffsetDark
        {
            get { return _HelligkeitOffsetDark.AktValue; }
            set
            {
                if (_ReadOnly)
                    return;

                _HelligkeitOffsetDark.AktValue = value;
                Save();
            }
        }

        /// <summary>
        /// Returns the three brightness offsets to their defaults without checking _ReadOnly and
        /// without saving. The change reaches the registry with the next Save, whether that is
        /// called directly or through any property setter.
        /// </summary>
        public static void ResetHelligkeitsOffset()
        {
            _HelligkeitOffsetLight.Reset();
            _HelligkeitOffset.Reset();
            _HelligkeitOffsetDark.Reset();
        }

        /// <summary>
        /// Writes each flagged entry and clears its flag, so a repeated Save with nothing changed
        /// makes no registry writes.
        /// </summary>
        public static void Save()
        {
            if (_ReadOnly)
                return;

            RegistryKey regKey = Registry.CurrentUser.CreateSubKey(REGPATH);

            foreach (var el in lstConfigValues)
            {
                if (el.Changed)
                {
                    // SetValue with an int stores a DWORD. OrigValue then moves to the saved
                    // value, so later setter comparisons are made against what is now stored.
                    regKey.SetValue(el.Name, el.AktValue);
                    el.Changed = false;
                    el.OrigValue = el.AktValue;
                }

            }

            foreach (var el in lstConfigValuesIntNullable)
            {
                if (el.Changed)
                {
                    if (el.AktValue == null)
                    {
                        // The false argument makes a missing value not an error; the load path
                        // relies on this when the value was never stored.
                        regKey.DeleteValue(el.Name, false);
                    }
                    else
                    {
                        regKey.SetValue(el.Name, el.AktValue);
                    }
                    el.Changed = false;
                    el.OrigValue = el.AktValue;
                }
            }
            foreach (var el in lstConfigValueBools)
            {
                if (el.Changed)
                {
                    regKey.SetValue(el.Name, el.AktValue);
                    el.Changed = false;
                    el.OrigValue = el.AktValue;
                }
            }

            foreach (var el in lstConfigValueStrings)
            {
                if (el.Changed)
                {
                    regKey.SetValue(el.Name, el.AktValue);
                    el.Changed = false;
                    el.OrigValue = el.AktValue;
                }
            }

            regKey.Close();
        }
    }

    /// <summary>
    /// Holds one nullable integer setting: OrigValue is what was last loaded or saved, AktValue is
    /// the current value, and Changed marks it for the next Save. The default is kept apart from
    /// OrigValue so Reset can return to it after loading has replaced OrigValue.
    /// </summary>
    public class ConfigValueIntNullable
    {
        readonly int? _defaultValue;
        public ConfigValueIntNullable(string name, int? defaultValue)
        {
            Name = name;
            OrigValue = defaultValue;
            _defaultValue = defaultValue;
        }
        public string Name { get; set; }
        public int? OrigValue { get; set; }
        private int? _AktValue;
        public int? AktValue
        {
            get
            {
                return _AktValue;
            }
            set
            {
                // For int?, null versus a number counts as different and null versus null as
                // equal. The setter raises Changed but never clears it, so setting 5 and then back
                // to the original still leaves the entry flagged until Save clears it.
                if (value != OrigValue)
                {
                    Changed = true;
                }
                _AktValue = value;
            }
        }
        public bool Changed { get; set; }
        /// <summary>
        /// Same rule as ConfigValue.Reset, applied to a nullable default. A null default flags the
        /// entry whenever OrigValue holds a number, and Save then deletes the stored value.
        /// </summary>
        internal void Reset()
        {
            if (_defaultValue != OrigValue)
            {
                Changed = true;
            }
            _AktValue = _defaultValue;
        }
    }

    /// <summary>
    /// Integer counterpart of ConfigValueIntNullable, with the same roles for OrigValue, AktValue
    /// and Changed. Its backing field starts at 0, not the default, until the static constructor
    /// assigns it.
    /// </summary>
    public class ConfigValue
    {
        readonly int _defaultValue;
        public ConfigValue(string name, int defaultValue)
        {
            Name = name;
            OrigValue = defaultValue;
            _defaultValue = defaultValue;
        }
        public string Name { get; set; }
        public int OrigValue { get; set; }
        private int _AktValue;
        public int AktValue
        {
            get
            {
                return _AktValue;
            }
            set
            {
                if (value != OrigValue)
                {
                    Changed = true;
                }
                _AktValue = value;
            }
        }
        public bool Changed { get; set; }

        /// <summary>
        /// Writes the default straight into the backing field, bypassing the setter, and flags the
        /// entry when the default differs from OrigValue. Example: dark offset default -70, stored
        /// -50, so OrigValue is -50. Reset then sets Changed and AktValue to -70, and the next Save
        /// writes -70. If default and OrigValue match, an existing flag is kept, not cleared.
        /// </summary>
        internal void Reset()
        {
            if (_defaultValue != OrigValue)
            {
                Changed = true;
            }
            _AktValue = _defaultValue;
        }
    }

    /// <summary>
    /// Bool setting with the same change tracking but no kept default and no Reset, so it can only
    /// return to its default by being assigned.
    /// </summary>
    public class ConfigValueBool
    {
        public ConfigValueBool(string name, bool defaultValue)
        {
            Name = name;
            OrigValue = defaultValue;
        }
        public string Name { get; set; }
        public bool OrigValue { get; set; }
        private bool _AktValue;
        public bool AktValue
        {
            get
            {
                return _AktValue;
            }
            set
            {
                if (value != OrigValue)
                {
                    Changed = true;
                }
                _AktValue = value;
            }
        }
        public bool Changed { get; set; }
    }

    /// <summary>
    /// String setting with the same change tracking and no Reset.
    /// </summary>
    public class ConfigValueString
    {
        public ConfigValueString(string name, string defaultValue)
        {
            Name = name;
            OrigValue = defaultValue;
        }
        public string Name { get; set; }
        public string OrigValue { get; set; }
        private string _AktValue;
        public string AktValue
        {
            get
            {
                return _AktValue;
            }
            set
            {
                // != on strings compares the text ordinally, so "a" and "A" count as different and
                // a changed letter case is saved.
                if (value != OrigValue)
                {
                    Changed = true;
                }
                _AktValue = value;
            }
        }
        public bool Changed { get; set; }
    }
}
