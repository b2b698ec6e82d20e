/*
 * Turns named shortcut entries from Config\ShortcutKey.xml under the application base directory
 * into WPF input bindings. A public Set call picks the Form or UserControl list and reads the file
 * again. It then finds the entry whose name matches and parses its Key text, such as
 * "Ctrl+Shift+S", into a KeyGesture. Finally it binds the command to the main window or to the
 * given control. The Set calls turn any failure, from a missing file to an unknown name or
 * unparsable key text, into a false result instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.ComponentModel.Composition;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.MefExtensions.Modularity;
using MITEVEX.Interface;
using System.Text.RegularExpressions;
using MITEVEX.Module.Core.Models;


namespace MITEVEX.Module.Core.Base
{
    /// <summary>
    /// MEF shares one instance for this named contract, and the module registers a second instance
    /// as IShortcutKey. All state here is static, so both instances see the same error flag.
    /// </summary>
    [Export("ShortcutKeyHelper", typeof(IShortcutKey))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ShortcutKeyHelper : IShortcutKey
    {

        /// <summary>
        /// Selects which list of the file is searched and where the binding is added. A value with
        /// no case in the switches below leaves the list null, and the call returns false.
        /// </summary>
        enum ShortcutKeyArea{
            Form,
            UserControl,
            Windows
        }


        /// <summary>
        /// Static, so every instance shares it, and it is never reset. After the first read
        /// failure, later failures show no message.
        /// </summary>
        private static bool readErrorShown;

        /// <summary>
        /// Reads the file on every call. On any failure it shows the exception (once, although a
        /// toolbar binds six keys) and returns null; the caller's property access then throws and
        /// its catch returns false.
        /// </summary>
        private static KeyList getData()
        {
            String filename = AppDomain.CurrentDomain.BaseDirectory + @"Config\ShortcutKey.xml";
            XmlSerializer formatter = new XmlSerializer(typeof(KeyList));
            KeyList keyList = null;
            try
            {
                using (StreamReader sr = new StreamReader(filename))
                {
                    keyList = (KeyList)formatter.Deserialize(sr);
                    sr.Close();
                }
            }
            catch (Exception e)
            {
                if (!readErrorShown)
                {
                    readErrorShown = true;
                    MessageBox.Show(e.ToString());
                }
            }

            return keyList;
        }


        /// <summary>
        /// Removes every binding on the main window, including ones not added through this class.
        /// Bindings added to user controls stay.
        /// </summary>
        public void Clear()
        {
            Application.Current.MainWindow.InputBindings.Clear();
        }

        public bool SetShortcutKey_Form(String Name, CompositeCommand command)
        {
            return SetShortcutKey(Name, ShortcutKeyArea.Form,command);
        }

        public bool SetShortcutKey_UserControl(String Name, UserControl control, CompositeCommand command)
        {
            return SetShortcutKey(Name, ShortcutKeyArea.UserControl, command,control);
        }


        /// <summary>
        /// Looks up the name, builds the gesture and adds the binding. The catch turns any
        /// exception into false, for example a null result from getData or an entry whose Key
        /// attribute is missing, which makes the text passed to Split null.
        /// </summary>
        private static bool SetShortcutKey(String Name, ShortcutKeyArea area, ICommand command, UserControl control = null)
        {
            try
            {
                List<KeyItem> list = null;
                switch (area)
                {
                    case ShortcutKeyArea.Form:
                        list = getData().FormList;
                        break;
                    case ShortcutKeyArea.UserControl:
                        list = getData().UserControlList;
                        break;
                }

                if (list == null) { return false; }

                KeyGesture gesture = null;
                // Names compare exactly and case-sensitively. If the list holds a name twice, only
                // the first entry is used.
                foreach (KeyItem item in list)
                {
                    if (item.name == Name)
                    {
                        gesture = setShortcutKey(item.Key);
                        break;
                    }
                }

                if (gesture == null) { return false; }

                InputBinding bing = new InputBinding(command, gesture);

                int res = -1;

                switch (area)
                {
                    case ShortcutKeyArea.Form:
                        // InputBindingCollection.Add returns the index of the new item, so a
                        // non-negative result means the binding was added.
                        res = Application.Current.MainWindow.InputBindings.Add(bing);
                        break;
                    case ShortcutKeyArea.UserControl:
                        if (control == null) { return false; }
                        res = control.InputBindings.Add(bing);
                        break;
                }

                if (res >= 0)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
            }
            return false;
        }

        private static KeyGesture SetShortcutKey(Key key, ModifierKeys modifierKeys)
        {
            return new KeyGesture(key, modifierKeys);
        }


        /// <summary>
        /// Every part before the last '+' is a modifier, and the last part is the key. Without
        /// modifiers, only navigation and F keys are accepted, so "a" gives null. "Ctrl+Shift+S"
        /// gives Control|Shift with Key.S.
        /// </summary>
        private static KeyGesture setShortcutKey(String Value)
        {

            String[] keys = Value.Split('+');
            ModifierKeys modifierKeys = ModifierKeys.None;

            for (int i = 0; i < keys.Length - 1; i++)
            {
                // Unrecognised modifier text adds nothing, so "Foo+F5" parses the same as "F5".
                modifierKeys = modifierKeys | getModifierKeys(keys[i]);
            }

            Key key = Key.None;
            if (modifierKeys == ModifierKeys.None)
            {
                key = getSingleKey(keys[keys.Length - 1]);
            }
            else
            {
                key = getAllKey(keys[keys.Length - 1]);
            }

            // Null only when neither a key nor a modifier was recognised.
            if (key == Key.None && modifierKeys == ModifierKeys.None) { return null; }

            return SetShortcutKey(key, modifierKeys);

        }

        private static ModifierKeys getModifierKeys(String key)
        {
            key = key.ToLower().Trim();
            switch (key)
            {
                case "ctrl": return ModifierKeys.Control;
                case "alt": return ModifierKeys.Alt;
                case "shift": return ModifierKeys.Shift;
                case "win": return ModifierKeys.Windows;
                default: return ModifierKeys.None;

            }
        }

        private static Key getSingleKey(String key)
        {
            key = key.ToLower().Trim();
            switch (key)
            {
                case "home": return Key.Home;
                case "end": return Key.End;
                case "insert": return Key.Insert;
                case "delete": return Key.Delete;
                case "pgup": return Key.Prior;
                case "pgdn": return Key.Next;
                case "pageup": return Key.Prior;
                case "pagedown": return Key.Next;
                default:
                    // Matches f1 through f12 only. Text such as "f0" or "f13" falls through to
                    // Key.None.
                    if (Regex.IsMatch(key, "^f[1-9]$|^f1[0-2]$"))
                    {
                        // WPF numbers F1 through F12 consecutively from 90, so "f12" gives 89 + 12
                        // = 101, which is Key.F12.
                        int num = int.Parse(Regex.Match(key, @"\d{1,}").Value);
                        //f1的值是90
                        return (Key)(89 + num);
                    }

                    break;
            }
            return Key.None;
        }


        private static Key getAllKey(String key)
        {
            // Navigation and F keys are tried first, then arrows, Enter and single letters. Only a
            // gesture with at least one recognised modifier reaches this method.
            Key singlekey = getSingleKey(key);
            if (singlekey != Key.None)
            {
                return singlekey;
            }

            key = key.ToLower().Trim();

            switch (key)
            {
                case "enter": return Key.Return;
                case "up": return Key.Up;
                case "down": return Key.Down;
                case "left": return Key.Left;
                case "right": return Key.Right;
                default:
                    // Only an empty string or a single letter matches. The whitespace check then
                    // rejects the empty match, so "ab" and "" both give Key.None.
                    String value = Regex.Match(key, @"^[a-z]?$").Value;
                    // WPF numbers A through Z consecutively from 44, so "s" gives 115 - 97 + 44 =
                    // 62, which is Key.S.
                    if (!String.IsNullOrWhiteSpace(value))
                    {
                        //a的ASCLL值是97
                        return (Key)(char.Parse(value) - 97 + 44);
                    }
                    break;
            }
            return Key.None;
        }



    }
}
