// Stand-in for the business server's stored state (the client's terminal registration, favourites,
// declarations and receipts) and its fixed data (areas, plug-ins, users, parameter tables).
// Fixed data: bizdata\ beside the program (areas.json, plugins.json, users.json, codetable\<table>.json).
// State: data\biz\state.json and data\biz\<bizType>\<bizKey>.json; sessions live in memory only.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SwServer
{
    public static class BizState
    {
        public static readonly object Sync = new object();

        private static readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();

        private static JObject state;

        public static string ConfDir
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bizdata"); }
        }

        public static string BizDir
        {
            get { return Path.Combine(HttpServer.DataDir, "biz"); }
        }

        /// <summary>
        /// A file of bizdata\ as JSON.
        /// </summary>
        public static JToken Conf(string name)
        {
            return JToken.Parse(File.ReadAllText(Path.Combine(ConfDir, name), Encoding.UTF8));
        }

        /// <summary>
        /// The stored state (call under Sync): randoms, clients, favorites, declarations, counters.
        /// </summary>
        public static JObject State
        {
            get
            {
                if (state == null)
                {
                    string file = Path.Combine(BizDir, "state.json");
                    state = File.Exists(file) ? JObject.Parse(File.ReadAllText(file, Encoding.UTF8)) : new JObject();
                    foreach (string name in new[] { "randoms", "declarations" })
                    {
                        if (state[name] == null) state[name] = new JArray();
                    }
                    foreach (string name in new[] { "clients", "favorites", "counters" })
                    {
                        if (state[name] == null) state[name] = new JObject();
                    }
                }
                return state;
            }
        }

        public static void Save()
        {
            Directory.CreateDirectory(BizDir);
            string file = Path.Combine(BizDir, "state.json");
            File.WriteAllText(file + ".tmp", State.ToString(), Encoding.UTF8);
            File.Delete(file);
            File.Move(file + ".tmp", file);
        }

        /// <summary>
        /// The next number of a counter (call under Sync).
        /// </summary>
        public static long Next(string counter)
        {
            JObject counters = (JObject)State["counters"];
            long next = (counters.Value<long?>(counter) ?? 0) + 1;
            counters[counter] = next;
            return next;
        }

        /// <summary>
        /// The hardware id the client sealed with one of our random numbers (043 CharacterCode:
        /// Base64(SHA-256(hardware) XOR SHA-256(random))), opened with that random; null if not 32 bytes.
        /// </summary>
        public static string OpenInstallId(string hid, string random)
        {
            byte[] sealedId;
            try
            {
                sealedId = Convert.FromBase64String(hid ?? "");
            }
            catch (FormatException)
            {
                return null;
            }
            if (sealedId.Length != 32)
            {
                return null;
            }
            using (SHA256 sha = SHA256.Create())
            {
                byte[] key = sha.ComputeHash(Encoding.UTF8.GetBytes(random));
                return Convert.ToBase64String(sealedId.Select((b, i) => (byte)(b ^ key[i])).ToArray());
            }
        }

        public static string NewToken(int bytes)
        {
            byte[] data = new byte[bytes];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(data);
            }
            return BitConverter.ToString(data).Replace("-", "");
        }

        /// <summary>
        /// Minutes a session lives after its last request: appSetting sessionTimeoutMinutes, else 30.
        /// </summary>
        private static int TimeoutMinutes
        {
            get
            {
                int minutes;
                return int.TryParse(ConfigurationManager.AppSettings["sessionTimeoutMinutes"], out minutes) && minutes > 0 ? minutes : 30;
            }
        }

        public static string NewSession(JObject user)
        {
            lock (sessions)
            {
                string id = NewToken(16);
                sessions[id] = new Session { User = user, LastAccess = DateTime.Now };
                return id;
            }
        }

        /// <summary>
        /// The account of a live session (its time is renewed), or null for an unknown or expired one.
        /// </summary>
        public static JObject SessionUser(string sessionId)
        {
            lock (sessions)
            {
                Session session;
                if (sessionId == null || !sessions.TryGetValue(sessionId, out session))
                {
                    return null;
                }
                if (DateTime.Now - session.LastAccess > TimeSpan.FromMinutes(TimeoutMinutes))
                {
                    sessions.Remove(sessionId);
                    return null;
                }
                session.LastAccess = DateTime.Now;
                return session.User;
            }
        }

        private class Session
        {
            public JObject User;

            public DateTime LastAccess;
        }
    }
}
