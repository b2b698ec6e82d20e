using System.Collections.Generic;
using System.Windows.Forms;

namespace TelraLia.Pub.Utils.cache
{
    /// <summary>
    /// 全局窗体缓存: 主窗体(用于切换到界面线程)、按方法名缓存的插件窗体, 以及调试标志.
    /// </summary>
    public static class FormStaticCache
    {
        public static bool Debug;

        /// <summary>
        /// Read without a lock. FileUploadForm marshals through it, so it has to be assigned first.
        /// </summary>
        public static Form mainForm;

        /// <summary>
        /// Every access goes through a lock on this dictionary.
        /// </summary>
        private static readonly Dictionary<string, Form> forms = new Dictionary<string, Form>();

        /// <summary>
        /// A later GetForm takes the lock again, so the answer may have changed in between.
        /// </summary>
        public static bool HasForm(string key)
        {
            lock (forms)
            {
                return forms.ContainsKey(key);
            }
        }

        public static void PutForm(string key, Form f)
        {
            lock (forms)
            {
                // Replaces any form under the same key; the old form is neither closed nor
                // disposed.
                forms[key] = f;
            }
        }

        public static Form GetForm(string key)
        {
            lock (forms)
            {
                Form f;
                // Null when the key is absent.
                return forms.TryGetValue(key, out f) ? f : null;
            }
        }
    }
}
