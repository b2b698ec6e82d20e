// Stand-in for the business server's routes as the client (MITEVEX, its transactions SW.* in
// Microsoft.SW.Frame's Config\Transactions.xml) calls them. Replies are the server's JSON:
// {resultFlag:"1"|"0", failCode, failInfo, retData} or the bare data (lists, random number).
//   terminal:   sw/start/getRandomNumber, searchClientId, getAreaList, createClientId, getPluginListByArea
//   after login (session cookie JSESSIONID, else a redirect to cas/login):
//               sw/start/getFavorites, setFavorites; sw/parameter/info, realTimeQuery;
//               sw/biz/dec/getEdocId, sw/biz/dec/save, sw/biz/mft/declare; sw/imp/getReceipt
//   login:      cas/login (username, password) -> session cookie and the account as JSON
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SwServer
{
    public static class BizRoutes
    {
        public static void Register(IDictionary<string, Action<HttpContext>> routes)
        {
            routes["/sw/start/getRandomNumber"] = GetRandomNumber;
            routes["/sw/start/searchClientId"] = SearchClientId;
            routes["/sw/start/getAreaList"] = GetAreaList;
            routes["/sw/start/createClientId"] = CreateClientId;
            routes["/sw/start/getPluginListByArea"] = GetPluginListByArea;
            routes["/sw/start/getFavorites"] = c => WithSession(c, GetFavorites);
            routes["/sw/start/setFavorites"] = c => WithSession(c, SetFavorites);
            routes["/sw/parameter/info"] = c => WithSession(c, ParameterInfo);
            routes["/sw/parameter/realTimeQuery"] = c => WithSession(c, RealTimeQuery);
            routes["/sw/biz/dec/getEdocId"] = c => WithSession(c, GetEdocId);
            routes["/sw/biz/dec/save"] = c => WithSession(c, (ctx, user) => SaveDeclaration(ctx, user, "dec"));
            routes["/sw/biz/mft/declare"] = c => WithSession(c, (ctx, user) => SaveDeclaration(ctx, user, "mft"));
            routes["/sw/imp/getReceipt"] = c => WithSession(c, GetReceipt);
            routes["/cas/login"] = Login;
            routes["/subcenter/"] = SubCenter;
        }

        /// <summary>
        /// The data sub-centre of a card's RA code (the RA plug-in's locked-PIN text): {"data": "..."},
        /// or no "data" for an unknown code.
        /// </summary>
        private static void SubCenter(HttpContext context)
        {
            var center = BizState.Conf("subcenters.json").FirstOrDefault(c => (string)c["raCode"] == Get(Query(context.Request), "raCode"));
            Json(context, center == null ? new JObject() : new JObject { { "data", center["info"] } });
        }

        private static void GetRandomNumber(HttpContext context)
        {
            string random = BizState.NewToken(16);
            lock (BizState.Sync)
            {
                JArray randoms = (JArray)BizState.State["randoms"];
                randoms.Insert(0, new JObject { { "value", random }, { "used", false } });
                while (randoms.Count > 200) randoms.RemoveAt(randoms.Count - 1);
                BizState.Save();
            }
            Json(context, new JObject { { "randomNumber", random } });
        }

        /// <summary>
        /// The client registered for the hardware id (sealed with any random we gave out).
        /// </summary>
        private static void SearchClientId(HttpContext context)
        {
            var query = Query(context.Request);
            string areaCode = Get(query, "areaCode");
            lock (BizState.Sync)
            {
                foreach (JObject random in BizState.State["randoms"])
                {
                    string id = BizState.OpenInstallId(Get(query, "hid"), (string)random["value"]);
                    var client = id == null ? null : BizState.State["clients"][id] as JObject;
                    if (client != null && (areaCode == "" || areaCode == (string)client["areaCode"]))
                    {
                        Json(context, ClientReply(context.Request, client));
                        return;
                    }
                }
            }
            Json(context, Fail("01", "终端未注册"));
        }

        private static void GetAreaList(HttpContext context)
        {
            string areaCode = Get(Query(context.Request), "areaCode");
            Json(context, new JArray(Areas(context.Request).Where(a => areaCode == "" || (string)a["areaCode"] == areaCode || (string)a["pAreaCode"] == areaCode)));
        }

        /// <summary>
        /// Registers the hardware id (sealed with our newest unused random) in an area; a machine
        /// registered before keeps its client id and gets the new area.
        /// </summary>
        private static void CreateClientId(HttpContext context)
        {
            JObject body = Body(context.Request);
            var area = Areas(context.Request).FirstOrDefault(a => (string)a["areaCode"] == (string)body["areaCode"]);
            if (area == null)
            {
                Json(context, Fail("02", "区域不存在:" + body["areaCode"]));
                return;
            }
            lock (BizState.Sync)
            {
                var random = BizState.State["randoms"].FirstOrDefault(r => !(bool)r["used"]);
                string id = random == null ? null : BizState.OpenInstallId((string)body["hid"], (string)random["value"]);
                if (id == null)
                {
                    Json(context, Fail("01", "终端硬件标识无效"));
                    return;
                }
                random["used"] = true;
                var client = BizState.State["clients"][id] as JObject;
                if (client == null)
                {
                    client = new JObject { { "clientId", (string)area["areaCode"] + BizState.Next("client").ToString("D8") }, { "created", Now() } };
                    BizState.State["clients"][id] = client;
                }
                client["areaCode"] = area["areaCode"];
                foreach (string name in new[] { "mac", "cpu", "mem", "hd", "os", "applyHospital" })
                {
                    client[name] = body[name];
                }
                BizState.Save();
                Json(context, ClientReply(context.Request, client));
            }
        }

        private static void GetPluginListByArea(HttpContext context)
        {
            string areaCode = Get(Query(context.Request), "areaCode");
            Json(context, new JArray(Plugins().Where(p => p["areas"] == null || !p["areas"].Any() || p["areas"].Any(a => (string)a == areaCode)).Select(Published)));
        }

        private static void GetFavorites(HttpContext context, JObject user)
        {
            string userId = Get(Query(context.Request), "userId");
            var plugins = Plugins().ToList();
            lock (BizState.Sync)
            {
                var ids = (BizState.State["favorites"][userId] ?? new JArray()).Select(i => (string)i);
                Json(context, new JArray(ids.Select(i => plugins.FirstOrDefault(p => (string)p["pluginId"] == i)).Where(p => p != null).Select(Published)));
            }
        }

        /// <summary>
        /// Refused for another user's favourites and for plug-ins that do not exist.
        /// </summary>
        private static void SetFavorites(HttpContext context, JObject user)
        {
            JObject body = Body(context.Request);
            string userId = (string)body["userId"];
            var ids = (body["pluginList"] ?? new JArray()).Select(i => (string)i).ToList();
            string unknown = ids.FirstOrDefault(i => !Plugins().Any(p => (string)p["pluginId"] == i));
            if (userId != (string)user["accountName"])
            {
                Json(context, Fail("02", "只能设置当前登录用户的收藏"));
            }
            else if (unknown != null)
            {
                Json(context, Fail("03", "插件不存在:" + unknown));
            }
            else
            {
                lock (BizState.Sync)
                {
                    BizState.State["favorites"][userId] = new JArray(ids.Distinct());
                    BizState.Save();
                }
                Json(context, new JObject { { "resultFlag", "1" }, { "failCode", "" }, { "failInfo", "" } });
            }
        }

        /// <summary>
        /// [{synNm, versionTime}] of the versioned tables changed after versionTime ("" = all).
        /// </summary>
        private static void ParameterInfo(HttpContext context, JObject user)
        {
            string since = (string)Body(context.Request)["versionTime"] ?? "";
            var info = new JArray();
            foreach (string file in Directory.GetFiles(Path.Combine(BizState.ConfDir, "codetable"), "*.json").OrderBy(f => f))
            {
                string version = (string)BizState.Conf(Path.Combine("codetable", Path.GetFileName(file)))["versionTime"];
                if (!string.IsNullOrEmpty(version) && string.CompareOrdinal(version, since) > 0)
                {
                    info.Add(new JObject { { "synNm", Path.GetFileNameWithoutExtension(file) }, { "versionTime", version } });
                }
            }
            Json(context, info);
        }

        /// <summary>
        /// Rows of a table: condition "1" or "" (all) or col='value' [and ...]; orderCondition
        /// "col [desc]"; pageNum (from 1) and rowNum. A table this server does not know has no rows.
        /// </summary>
        private static void RealTimeQuery(HttpContext context, JObject user)
        {
            var query = Query(context.Request);
            string table = Get(query, "tableName");
            string file = Path.Combine(BizState.ConfDir, "codetable", table + ".json");
            if (!Regex.IsMatch(table, "^[A-Za-z0-9_]+$") || !File.Exists(file))
            {
                Json(context, new JArray());
                return;
            }
            IEnumerable<JToken> rows = BizState.Conf(Path.Combine("codetable", table + ".json"))["rows"];
            var condition = Regex.Split(Get(query, "condition").Trim(), @"\s+and\s+", RegexOptions.IgnoreCase)
                .Where(c => c != "" && c != "1").Select(c => Regex.Match(c, @"^(\w+)\s*=\s*'?([^']*)'?$")).ToList();
            if (condition.Any(m => !m.Success))
            {
                Json(context, Fail("02", "查询条件无效:" + Get(query, "condition")));
                return;
            }
            rows = rows.Where(r => condition.All(m => (string)r[m.Groups[1].Value] == m.Groups[2].Value));
            string[] order = Get(query, "orderCondition").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (order.Length > 0)
            {
                rows = order.Length > 1 && order[1].Equals("desc", StringComparison.OrdinalIgnoreCase)
                    ? rows.OrderByDescending(r => (string)r[order[0]], StringComparer.Ordinal)
                    : rows.OrderBy(r => (string)r[order[0]], StringComparer.Ordinal);
            }
            int page, size;
            int.TryParse(Get(query, "pageNum"), out page);
            if (int.TryParse(Get(query, "rowNum"), out size) && size > 0)
            {
                rows = rows.Skip((Math.Max(page, 1) - 1) * size).Take(size);
            }
            Json(context, new JArray(rows));
        }

        /// <summary>
        /// needNumber (in the header's data) new edoc numbers, comma-separated in retData {"edocId":...}.
        /// </summary>
        private static void GetEdocId(HttpContext context, JObject user)
        {
            int count = 0;
            try
            {
                count = (int?)JObject.Parse((string)Body(context.Request)["data"] ?? "{}")["needNumber"] ?? 0;
            }
            catch (JsonException)
            {
            }
            if (count < 1 || count > 1000)
            {
                Json(context, Fail("01", "needNumber无效"));
                return;
            }
            var ids = new List<string>();
            lock (BizState.Sync)
            {
                for (int i = 0; i < count; i++)
                {
                    ids.Add("E" + DateTime.Now.ToString("yyyyMMdd") + BizState.Next("edoc").ToString("D8"));
                }
                BizState.Save();
            }
            Json(context, Ok(new JObject { { "edocId", string.Join(",", ids) } }.ToString(Formatting.None), ""));
        }

        /// <summary>
        /// Stores a declaration (DEC save / MFT declare) under a new business key and queues its receipt.
        /// </summary>
        private static void SaveDeclaration(HttpContext context, JObject user, string bizType)
        {
            JObject body = Body(context.Request);
            string format = ((string)body["format"] ?? "json").ToLowerInvariant();
            string data = (string)body["data"];
            try
            {
                if (string.IsNullOrWhiteSpace((string)body["msgType"]) || string.IsNullOrWhiteSpace(data))
                {
                    throw new FormatException("msgType或data为空");
                }
                if (format == "xml") XDocument.Parse(data); else JToken.Parse(data);
            }
            catch (Exception e) when (e is FormatException || e is System.Xml.XmlException || e is JsonException)
            {
                Json(context, Fail("01", "报文格式错误:" + e.Message));
                return;
            }
            string bizKey;
            lock (BizState.Sync)
            {
                bizKey = bizType.ToUpperInvariant() + DateTime.Now.ToString("yyyyMMdd") + BizState.Next(bizType).ToString("D8");
                string folder = Path.Combine(BizState.BizDir, bizType);
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, bizKey + ".json"), body.ToString(), Encoding.UTF8);
                ((JArray)BizState.State["declarations"]).Add(new JObject
                {
                    { "bizKey", bizKey }, { "bizType", bizType }, { "user", user["accountName"] },
                    { "msgType", body["msgType"] }, { "functionCode", body["functionCode"] }, { "savedTime", Now() }, { "delivered", false }
                });
                BizState.Save();
            }
            Json(context, Ok(bizKey, "保存成功"));
        }

        /// <summary>
        /// The receipts of the user's saved declarations of a bizType (the header's data {"bizType":...}),
        /// each handed out once; failCode 05 when there is none. Each receipt is a JSON document
        /// {"Receipt":{...}}, whatever the declaration's format.
        /// </summary>
        private static void GetReceipt(HttpContext context, JObject user)
        {
            string bizType = "";
            try
            {
                bizType = (string)JObject.Parse((string)Body(context.Request)["data"] ?? "{}")["bizType"] ?? "";
            }
            catch (JsonException)
            {
            }
            var items = new JArray();
            lock (BizState.Sync)
            {
                foreach (JObject dec in BizState.State["declarations"].Where(d => !(bool)d["delivered"]
                    && (string)d["bizType"] == bizType.ToLowerInvariant() && (string)d["user"] == (string)user["accountName"]))
                {
                    var receipt = new JObject
                    {
                        { "bizKey", dec["bizKey"] }, { "msgType", dec["msgType"] }, { "functionCode", dec["functionCode"] },
                        { "retCode", "0" }, { "retInfo", "保存成功" }, { "noticeDate", dec["savedTime"] }
                    };
                    items.Add(new JObject { { "bizKey", dec["bizKey"] }, { "bizType", dec["bizType"] }, { "receipt", new JArray(new JObject { { "Receipt", receipt } }) } });
                    dec["delivered"] = true;
                }
                BizState.Save();
            }
            Json(context, items.Count == 0 ? Fail("05", "暂无回执") : Ok(items.ToString(Formatting.None), ""));
        }

        /// <summary>
        /// username and password (query or form) of bizdata\users.json: a new session (cookie
        /// JSESSIONID) and {resultFlag, sessionId, accountVO}; without them the login form.
        /// </summary>
        private static void Login(HttpContext context)
        {
            var args = Query(context.Request);
            if ((context.Request.Headers["Content-Type"] ?? "").StartsWith("application/x-www-form-urlencoded"))
            {
                foreach (var pair in Decode(new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd()))
                {
                    args[pair.Key] = pair.Value;
                }
            }
            if (Get(args, "username") == "")
            {
                HttpServer.Log("{0} /cas/login -> login page", context.Request.HttpMethod);
                context.Response.ContentType = "text/html; charset=utf-8";
                byte[] page = Encoding.UTF8.GetBytes("<html><head><meta charset=\"utf-8\"><title>登录</title></head><body><form method=\"post\" action=\"/cas/login\">"
                    + "<input name=\"username\"/><input name=\"password\" type=\"password\"/><input type=\"hidden\" name=\"service\" value=\""
                    + WebUtility.HtmlEncode(Get(args, "service")) + "\"/><input type=\"submit\" value=\"登录\"/></form></body></html>");
                context.Response.OutputStream.Write(page, 0, page.Length);
                return;
            }
            var user = BizState.Conf("users.json").FirstOrDefault(u => (string)u["username"] == Get(args, "username") && (string)u["password"] == Get(args, "password"));
            if (user == null)
            {
                Json(context, Fail("01", "用户名或密码错误"), "text/plain; charset=utf-8");
                return;
            }
            var account = (JObject)user["accountVO"];
            string sessionId = BizState.NewSession(account);
            context.Response.AddHeader("Set-Cookie", "JSESSIONID=" + sessionId + "; Path=/; HttpOnly");
            // Shown in the client's browser control, which offers a JSON content type as a download.
            Json(context, new JObject { { "resultFlag", "1" }, { "sessionId", sessionId }, { "accountVO", account } }, "text/plain; charset=utf-8");
        }

        /// <summary>
        /// Runs the route for the account of the request's session; an unknown or expired session
        /// is sent to the login page, as the real server does.
        /// </summary>
        private static void WithSession(HttpContext context, Action<HttpContext, JObject> route)
        {
            string cookies = context.Request.Headers["Cookie"] ?? "";
            var match = Regex.Match(cookies, @"(?:^|;)\s*JSESSIONID=([^;]*)");
            JObject user = BizState.SessionUser(match.Success ? match.Groups[1].Value.Trim() : null);
            if (user == null)
            {
                HttpServer.Log("{0} {1} -> 302 session expired", context.Request.HttpMethod, context.Request.Url.AbsolutePath);
                context.Response.StatusCode = 302;
                context.Response.AddHeader("Location", Self(context.Request) + "cas/login?service=" + Uri.EscapeDataString(context.Request.Url.AbsoluteUri));
                return;
            }
            route(context, user);
        }

        private static JObject ClientReply(HttpRequest request, JObject client)
        {
            var area = Areas(request).FirstOrDefault(a => (string)a["areaCode"] == (string)client["areaCode"]) ?? new JObject();
            return new JObject
            {
                { "resultFlag", "1" }, { "clientId", client["clientId"] }, { "areaCode", client["areaCode"] },
                { "areaName", area["areaName"] }, { "areaCname", area["areaCname"] }, { "serverAddress", area["serverAddress"] }
            };
        }

        /// <summary>
        /// The areas of bizdata\areas.json; this server serves them all unless one names its own server.
        /// </summary>
        private static IEnumerable<JObject> Areas(HttpRequest request)
        {
            foreach (JObject area in BizState.Conf("areas.json"))
            {
                if (string.IsNullOrEmpty((string)area["serverAddress"]))
                {
                    area["serverAddress"] = Self(request);
                }
                yield return area;
            }
        }

        private static IEnumerable<JObject> Plugins()
        {
            return BizState.Conf("plugins.json").Cast<JObject>();
        }

        /// <summary>
        /// A plug-in as the client sees it (without the areas it is offered in).
        /// </summary>
        private static JObject Published(JObject plugin)
        {
            var copy = (JObject)plugin.DeepClone();
            copy.Remove("areas");
            return copy;
        }

        private static string Self(HttpRequest request)
        {
            return "http://" + (request.Headers["Host"] ?? "127.0.0.1") + "/";
        }

        private static JObject Ok(string retData, string info)
        {
            return new JObject { { "resultFlag", "1" }, { "failCode", "" }, { "failInfo", info }, { "retData", retData } };
        }

        private static JObject Fail(string code, string info)
        {
            return new JObject { { "resultFlag", "0" }, { "failCode", code }, { "failInfo", info }, { "retData", null } };
        }

        private static string Now()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// The query string decoded as a form ('+' is a space), as a web server decodes it.
        /// </summary>
        private static Dictionary<string, string> Query(HttpRequest request)
        {
            return Decode(request.Url.Query.TrimStart('?'));
        }

        private static Dictionary<string, string> Decode(string form)
        {
            var values = new Dictionary<string, string>();
            foreach (string pair in form.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] nv = pair.Split(new[] { '=' }, 2);
                values[WebUtility.UrlDecode(nv[0])] = nv.Length > 1 ? WebUtility.UrlDecode(nv[1]) : "";
            }
            return values;
        }

        private static string Get(Dictionary<string, string> values, string name)
        {
            string value;
            return values.TryGetValue(name, out value) ? value : "";
        }

        private static JObject Body(HttpRequest request)
        {
            string text = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            return string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
        }

        private static void Json(HttpContext context, JToken reply, string contentType = "application/json; charset=utf-8")
        {
            string text = reply.ToString(Formatting.None);
            HttpServer.Log("{0} {1} -> {2}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, text.Length > 200 ? text.Substring(0, 200) + "..." : text);
            context.Response.ContentType = contentType;
            byte[] body = Encoding.UTF8.GetBytes(text);
            context.Response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
