// Stand-in for the BelteNex backend (tdapi at AppConstants.BASE_URL), for Google Places
// (autocomplete, details) and for reverse geocoding (BELTENEX_PLACES_URL). State is loaded from
// data.json at start and changed by the writes for the run. Status rules as the app reads them:
// 200 = success, 404 = no data. Sign-in is always refused for want of a licence.
// Start: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using BelteNex.Server;

// Serves imitations of the app's backend routes under /tdapi, and of place autocomplete, place
// details and reverse geocoding, all from data held in memory after loading data.json once at
// start. The handlers that touch that data do so inside one shared lock, so what one request
// writes shows up in later reads of the same run. These writes include saved queries, check-ins,
// notifications, icons, settings and own fields.
var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
// Each request is printed, so a run (and a test, through Backend.Log) sees which calls arrived.
app.Use(async (ctx, next) => { Console.WriteLine($"REQ: {ctx.Request.Method} {ctx.Request.Path}{ctx.Request.QueryString}"); await next(); });

var dataPath = new[] { Path.Combine(builder.Environment.ContentRootPath, "data.json"), Path.Combine(AppContext.BaseDirectory, "data.json") }.First(File.Exists);
var D = Data.Load(dataPath);
var gate = new object();
var inv = CultureInfo.InvariantCulture;
var nextNotifId = D.notifications.Select(n => int.Parse(n.Id)).DefaultIfEmpty(500).Max() + 1;
var nextPicId = D.notifications.SelectMany(n => n.pictures ?? new()).Select(p => int.Parse(p.id)).DefaultIfEmpty(7000).Max() + 1;
var nextQueryId = D.queries.Select(q => q.Id).DefaultIfEmpty(300).Max() + 1;
const string NoLicence = "No License for TD Mobile";

// ---------- helpers ----------
IResult Locked(Func<IResult> f) { lock (gate) return f(); }
IResult NotFound() => Results.NotFound();
// Serialized at once, inside the lock, with the property names as written (the app's model names).
var jsonOptions = new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
IResult Json(object o) => Results.Text(JsonSerializer.Serialize(o, jsonOptions), "application/json; charset=utf-8");
async Task<JsonNode> Body(HttpRequest r)
{
    using var sr = new StreamReader(r.Body);
    var text = await sr.ReadToEndAsync();
    return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
}
// Property lookup ignoring case, as the app's Newtonsoft models are read.
JsonNode Get(JsonNode o, string name) =>
    o is JsonObject obj ? obj.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value : null;
string Str(JsonNode o, params string[] names)
{
    foreach (var n in names)
        if (Get(o, n) is JsonValue v)
            return v.GetValueKind() == JsonValueKind.String ? v.GetValue<string>() : v.ToJsonString();
    return null;
}
double Num(JsonNode o, string name) => double.TryParse(Str(o, name), NumberStyles.Float, inv, out var d) ? d : 0;
List<Criterion> Criteria(JsonNode o) =>
    (Get(o, "criteria") ?? Get(o, "criteriaWithOperators")) is JsonArray a
        ? a.Select(c => new Criterion { id = Str(c, "id"), Operator = Str(c, "Operator"), valFrom = Str(c, "valFrom") ?? "", valTo = Str(c, "valTo") ?? "" }).ToList()
        : new List<Criterion>();
// A '/' escaped inside a segment reaches the route still escaped; each segment is unescaped after the split.
string[] Segments(string rest) => (rest ?? "").Split('/').Select(Uri.UnescapeDataString).ToArray();
string PicBase(HttpRequest r) => $"{r.Scheme}://{r.Host}/pictures/";
string Now() => DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss", inv);
string Address(Store s) => $"{Data.Raw(s, 5)}<br />{Data.Raw(s, 6)} {Data.Raw(s, 7)}";

// The result-list reply: Table[0] the request, Table[1] the rows read by position, Table[2] the total.
IResult ResultTable(List<(Store s, double m)> found, int from, int count, string areaId, HttpRequest r)
{
    if (found.Count == 0) return NotFound();
    var page = found.Skip(Math.Max(from, 1) - 1).Take(count > 0 ? count : int.MaxValue);
    var rows = page.Select(x => new object[] {
        x.s.TDLinx, Data.Raw(x.s, 2), Data.Raw(x.s, 6), Data.Raw(x.s, 7), x.s.lat, x.s.lon, Math.Round(x.m),
        Data.Raw(x.s, 10), D.IconType(x.s), string.IsNullOrEmpty(x.s.photo) ? x.s.photo : PicBase(r) + x.s.photo, Data.Raw(x.s, 5), Data.Raw(x.s, 3) }).ToList();
    return Json(new
    {
        Table = new object[] {
            new { Columns = new[] { "dataAreaId", "recordFrom" }, Rows = new[] { new object[] { areaId, from } } },
            new { Columns = new[] { "TDLinx", "storeName", "postcode", "city", "storeLatitude", "storeLongitude", "distance", "salesArea", "iconType", "PhotoURL", "street", "type" }, Rows = rows },
            new { TotalRecNumber = found.Count } }
    });
}

object CritRow(FieldDef f, string area) => new
{
    critId = Data.CritId(f.no, area), critName = f.name, critType = f.type, isDropDown = f.dropDown, isAjax = f.ajax,
    parentCritId = Data.CritId(f.group, area), isSelectable = true, sort = f.sort
};
object GroupRow(Group g, string area) => new
{
    critId = Data.CritId(g.no, area), critName = g.name, critType = "group", isDropDown = false, isAjax = false,
    parentCritId = "", isSelectable = false, sort = g.sort
};
List<object> Tree(string area, Func<FieldDef, bool> which) =>
    D.groups.Where(g => D.fields.Any(f => f.group == g.no && which(f))).Select(g => GroupRow(g, area))
        .Concat(D.fields.Where(which).Select(f => CritRow(f, area))).ToList();

// Notifications in the shape of NotificationHistoryByUserModel; fields carry the store's value and the notified one.
List<object> NotifFields(Notification n)
{
    var s = D.StoreById(n.TDLinx);
    return D.notificationFields.OrderBy(nf => nf.sort).Select(nf => (nf, f: D.fields.First(x => x.no == nf.critNo)))
        .Where(x => n.fields.Any(v => v.critNo == x.f.no))
        .Select(x => (object)new
        {
            critid = Data.CritId(x.f.no, D.Setting("dataAreaVal")), fld_categ = D.GroupOf(x.f).name, fld_name = x.f.name, fld_alias = x.f.name, fld_expr = "",
            value = s == null ? "" : Data.Display(x.f, Data.Raw(s, x.f.no)), apinote_value = n.fields.First(v => v.critNo == x.f.no).value ?? ""
        }).ToList();
}
Dictionary<string, object> NotifModel(Notification n)
{
    var s = D.StoreById(n.TDLinx);
    var fields = NotifFields(n);
    return new Dictionary<string, object>
    {
        ["Name"] = s == null ? "" : Data.Raw(s, 2), ["Type"] = s == null ? "" : Data.Raw(s, 3), ["City"] = s == null ? "" : Data.Raw(s, 7),
        ["Street"] = s == null ? "" : Data.Raw(s, 5), ["Id"] = n.Id, ["TDLinx"] = n.TDLinx, ["Status"] = n.Status, ["ChangedBy"] = n.ChangedBy,
        ["changedAt"] = n.changedAt, ["NotifiedAt"] = n.NotifiedAt, ["NotifiedBy"] = D.user.UserName, ["NotifiedByID"] = D.user.UserID,
        ["Comment"] = n.Comment, ["ReviewComment"] = n.ReviewComment, ["GeoCode"] = n.GeoCode, ["CheckGeoCode"] = n.CheckGeoCode,
        ["Picture"] = n.pictures == null ? null : string.Join(":$:", n.pictures.Select(p => p.id + "|" + p.b64)), ["fields"] = fields, ["Table"] = fields
    };
}
// Writes a notification from an UpdateCustomerNotificationObject body.
void ApplyNotification(Notification n, JsonNode b)
{
    n.Comment = Str(b, "Remark") ?? n.Comment;
    n.GeoCode = Str(b, "Geocode") ?? n.GeoCode;
    n.CheckGeoCode = Str(b, "CheckGeocode") ?? n.CheckGeoCode;
    if (Get(b, "fields") is JsonArray fa)
        foreach (var fv in fa)
        {
            var f = D.Field(Str(fv, "critId"));
            if (f == null) continue;
            n.fields.RemoveAll(v => v.critNo == f.no);
            n.fields.Add(new NotifValue { critNo = f.no, value = Str(fv, "value") ?? "" });
        }
    // Picture: "" / "\"\"" for none, else pictures joined by ":$:", each "id|base64" or bare base64.
    foreach (var piece in (Str(b, "Picture") ?? "").Trim().Trim('"').Split(":$:", StringSplitOptions.RemoveEmptyEntries))
    {
        var bar = piece.IndexOf('|');
        var id = bar > 0 ? piece[..bar] : "";
        var b64 = bar >= 0 ? piece[(bar + 1)..] : piece;
        if (b64 == "" || n.pictures.Any(p => p.id == id)) continue;
        n.pictures.Add(new Picture { id = (nextPicId++).ToString(), b64 = b64 });
    }
}

object CheckinRow(Checkin c)
{
    var s = D.StoreById(c.TDLinx);
    var dated = Data.TryDate(c.localDateTime, out var d);
    var local = dated ? d.ToString("dd.MM.yyyy HH:mm", inv) : c.localDateTime;
    return new
    {
        User = D.user.UserName, UserName = D.user.UserName, c.TDLinx, checkinDate = dated ? d.ToString("yyyy-MM-ddTHH:mm:ss", inv) : c.localDateTime, Remark = c.Remark, Comments = c.Remark,
        Address = s == null ? "" : Address(s), Name = s == null ? "" : Data.Raw(s, 2), Type = s == null ? "" : Data.Raw(s, 3),
        Postcode = s == null ? "" : Data.Raw(s, 6), City = s == null ? "" : Data.Raw(s, 7), Street = s == null ? "" : Data.Raw(s, 5),
        chkinLocaldatetime = local, LocalDatetime = local, storeLatitude = s?.lat ?? 0, storeLongitude = s?.lon ?? 0,
        userLatitude = c.lat, userLongitude = c.lon
    };
}
IEnumerable<Checkin> CheckinsNewestFirst(Func<Checkin, bool> which) =>
    D.checkins.Where(which).OrderByDescending(c => Data.TryDate(c.localDateTime, out var d) ? d : DateTime.MinValue);

string OwnDisplay(JsonNode def, string raw) => Str(def, "type") == "boolean" && raw != "" ? (raw == "1" ? "Yes" : "No") : raw;

// ---------- users ----------
app.MapPost("/tdapi/Users/Login", () => Json(new { Status = false, Reason = NoLicence }));
app.MapMethods("/tdapi/Users/Logout", new[] { "GET", "POST" }, () => Json("OK"));

// ---------- settings ----------
app.MapGet("/tdapi/Settings/V1/Settings", () => Locked(() => Json(D.settings)));
app.MapPost("/tdapi/Settings/SetSettings", async (HttpRequest r) =>
{
    var b = await Body(r);
    var country = Str(b, "country") ?? "";
    var language = Str(b, "language") ?? "";
    return Locked(() =>
    {
        var g = D.settings["CountryLanguageGroup"].AsArray().FirstOrDefault(x =>
            (Str(x, "Country") == country || Str(x, "CountryShort") == country) && (Str(x, "Language") == language || Str(x, "LanguageShort") == language));
        if (g == null) return NotFound();
        D.settings["country"] = Str(g, "Country");
        D.settings["countryVal"] = Str(g, "CountryShort");
        D.settings["countryIsoCode"] = Str(g, "CountryShort");
        D.settings["language"] = Str(g, "Language");
        D.settings["languageVal"] = Str(g, "LanguageShort");
        var dist = (int)Num(b, "distance4ShopsNearMe");
        if (dist > 0) D.settings["distance4ShopsNearMe"] = dist;
        return Results.Ok();
    });
});
app.MapPost("/tdapi/Settings/SetDataArea/{id}", (string id) => Locked(() =>
{
    var a = D.Area(id);
    if (a == null) return NotFound();
    D.settings["dataAreaVal"] = a.dataAreaId;
    D.settings["dataArea"] = a.dataAreaName;
    return Results.Ok();
}));
app.MapGet("/tdapi/Settings/GetCurrentDataArea", () => Locked(() =>
    Json(new { DataAreaId = D.Setting("dataAreaVal"), DataAreaValue = D.Setting("dataArea") })));
app.MapGet("/tdapi/Settings/Fields4MapLegend/{**rest}", (string rest) => Locked(() =>
{
    var area = Segments(rest).LastOrDefault(x => x != "");
    return D.Area(area) == null ? NotFound() : Json(Tree(area, f => f.dropDown || f.ajax || f.type == "boolean"));
}));
app.MapPost("/tdapi/Settings/PutField4MapLegend/{**rest}", (string rest) => Locked(() =>
{
    var critId = (rest ?? "").Trim('/', '"');
    if (critId == "")
    {
        D.settings["mapLegend"] = "";
        D.settings["mapLegendCritId"] = "";
        return Results.Ok();
    }
    var f = D.Field(critId);
    if (f == null) return NotFound();
    D.settings["mapLegend"] = $"{D.GroupOf(f).name}->{f.name}";
    D.settings["mapLegendCritId"] = critId;
    return Results.Ok();
}));
app.MapGet("/tdapi/Settings/GetIcon4Criteria", (string CritId) => Locked(() =>
{
    var f = D.Field(CritId);
    if (f == null) return NotFound();
    var set = D.icons.TryGetValue(f.no.ToString(), out var m) ? m : new Dictionary<string, string>();
    return Json(D.Values(f, D.stores).Select(v => new
    {
        CritValue = v["picklistValue"], Image = set.TryGetValue(v["picklistId"], out var img) ? img : ""
    }));
}));
app.MapPost("/tdapi/Settings/SetIcon4Criteria/{critId}", async (string critId, HttpRequest r) =>
{
    var b = await Body(r);
    return Locked(() =>
    {
        var f = D.Field(critId);
        if (f == null || b is not JsonArray items) return NotFound();
        if (!D.icons.TryGetValue(f.no.ToString(), out var m)) D.icons[f.no.ToString()] = m = new();
        foreach (var it in items)
        {
            var value = Str(it, "CritValue") ?? "";
            if (f.type == "boolean") value = value is "Yes" or "1" ? "1" : "0";
            var img = Str(it, "Image") ?? "";
            if (img == "" || img == "00") m.Remove(value); else m[value] = img;
        }
        return Results.Ok();
    });
});
app.MapGet("/tdapi/Settings/ClearIcon4Criteria/{critId}", (string critId) => Locked(() =>
{
    var f = D.Field(critId);
    if (f == null) return NotFound();
    D.icons.Remove(f.no.ToString());
    return Results.Ok();
}));

// ---------- pick lists ----------
app.MapGet("/tdapi/PickLists/DataAreas", () => Locked(() => Json(D.dataAreas.Select(a => new { a.dataAreaId, a.dataAreaName }))));
app.MapGet("/tdapi/PickLists/PickList/{**rest}", (string rest) => Locked(() =>
{
    var seg = Segments(rest).Where(x => x != "").ToList();
    var f = seg.Count >= 2 ? D.Field(seg[^2]) : null;
    if (f == null) return NotFound();
    var vals = D.Values(f, D.InArea(seg[^1]));
    return vals.Count == 0 ? NotFound() : Json(vals);
}));
// Dynamic pick list: the values among the stores that the other criteria and the distance leave.
app.MapPost("/tdapi/PickLists/V1/PickList", async (HttpRequest r) =>
{
    var b = await Body(r);
    return Locked(() =>
    {
        var f = D.Field(Str(b, "criterId"));
        if (f == null) return NotFound();
        var area = Str(b, "dataAreaId");
        var within = Str(b, "isDynamic") == "true"
            ? D.Search(Num(b, "latitude"), Num(b, "longitude"), Num(b, "distance"), area, Criteria(b).Where(c => D.Field(c.id)?.no != f.no)).Select(x => x.s)
            : D.InArea(area);
        var vals = D.Values(f, within);
        return vals.Count == 0 ? NotFound() : Json(vals);
    });
});
// start is 1-based; limit is the last position when it is not below start, else a count.
List<Dictionary<string, string>> PageOf(List<Dictionary<string, string>> vals, int start, int limit) =>
    vals.Skip(Math.Max(start, 1) - 1).Take(limit >= start ? limit - Math.Max(start, 1) + 1 : limit).ToList();
app.MapGet("/tdapi/PickLists/AutoCompleteResults/{**rest}", (string rest) => Locked(() =>
{
    var seg = Segments(rest);
    if (seg.Length < 5) return NotFound();
    var f = D.Field(seg[0]);
    if (f == null) return NotFound();
    int.TryParse(seg[2], out var start);
    int.TryParse(seg[3], out var limit);
    return Json(PageOf(D.Values(f, D.InArea(seg[4]), seg[1]), start, limit));
}));
app.MapPost("/tdapi/PickLists/V1/AutoCompleteResults", async (HttpRequest r) =>
{
    var b = await Body(r);
    return Locked(() =>
    {
        var f = D.Field(Str(b, "criterionId"));
        if (f == null) return NotFound();
        var page = PageOf(D.Values(f, D.InArea(Str(b, "dataAreaId")), Str(b, "searchStr")), (int)Num(b, "start"), (int)Num(b, "limit"));
        return page.Count == 0 ? NotFound() : Json(page);
    });
});
// Full-text store search (store-code search): every word must occur in the store's code or address.
app.MapPost("/tdapi/PickLists/AddressesByFullText", (string Project, string SearchStr, int? Limit) => Locked(() =>
{
    var words = (SearchStr ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
    var hits = D.stores.Where(s => string.IsNullOrEmpty(Project) || s.country == Project)
        .Select(s => (s, text: $"{Data.Raw(s, 2)}, {Data.Raw(s, 5)}, {Data.Raw(s, 6)} {Data.Raw(s, 7)}"))
        .Where(x => words.Length > 0 && words.All(w => (x.s.TDLinx + " " + x.text).Contains(w, StringComparison.OrdinalIgnoreCase)))
        .Take(Limit ?? 10).Select(x => new { picklistId = x.s.TDLinx, picklistValue = x.text }).ToList();
    return hits.Count == 0 ? NotFound() : Json(hits);
}));

// ---------- search ----------
app.MapGet("/tdapi/Search/DefaultCriteria/{area}", (string area) => Locked(() =>
    D.Area(area) == null ? NotFound() : Json(D.defaultCriteria.Select(no => D.fields.First(f => f.no == no))
        .Select(f => new { critId = Data.CritId(f.no, area), critName = f.name, critType = f.type, isDropDown = f.dropDown, isAjax = f.ajax }))));
app.MapGet("/tdapi/Search/CriteriaTree/{area}", (string area) => Locked(() =>
    D.Area(area) == null ? NotFound() : Json(Tree(area, f => true))));

// ---------- result lists ----------
app.MapPost("/tdapi/ResultLists/ResultListWithOperators", async (HttpRequest r) =>
{
    var b = await Body(r);
    return Locked(() =>
    {
        var area = Str(b, "dataAreaId");
        var found = D.Search(Num(b, "latitude"), Num(b, "longitude"), Num(b, "distance"), area, Criteria(b));
        return ResultTable(found, (int)Num(b, "recordFrom"), (int)Num(b, "recordNumber"), area, r);
    });
});
app.MapPost("/tdapi/ResultLists/ResultListBySavedQuery", async (HttpRequest r) =>
{
    var b = await Body(r);
    return Locked(() =>
    {
        var q = D.queries.FirstOrDefault(x => x.Id == (int)Num(b, "queryId"));
        if (q == null) return NotFound();
        var area = q.dataAreaId.ToString(inv);
        var max = (int)Num(b, "maxRecords");
        var page = Math.Max((int)Num(b, "pageNumber"), 1);
        var found = D.Search(Num(b, "latitude"), Num(b, "longitude"), q.distance, area, q.criteria);
        return ResultTable(found, (page - 1) * max + 1, max, area, r);
    });
});
app.MapPost("/tdapi/ResultLists/ResultListByHierarchy", async (HttpRequest r) =>
{
    var b = await Body(r);
    return Locked(() =>
    {
        var ids = (Str(b, "tdLinx") ?? "").Split(new[] { ',', ';', '|', ' ' }, StringSplitOptions.RemoveEmptyEntries);
        var grp = D.continueWith.FirstOrDefault(g => g.groupId == (int)Num(b, "resultGroupId"));
        double lat = Num(b, "latitude"), lon = Num(b, "longitude");
        var found = D.stores.Where(s => ids.Any(id => D.IsUnder(s, id)))
            .Where(s => grp == null || grp.filterField == 0 || Data.Raw(s, grp.filterField) == grp.filterValue)
            .Select(s => (s, m: Data.DistanceM(lat, lon, s.lat, s.lon))).OrderBy(x => x.m).ToList();
        return ResultTable(found, (int)Num(b, "recordfrom"), (int)Num(b, "recordnumber"), D.Setting("dataAreaVal"), r);
    });
});

// ---------- saved queries ----------
app.MapGet("/tdapi/Queries/QueryList/{**rest}", () => Locked(() =>
    D.queries.Count == 0 ? NotFound() : Json(new { Items = D.queries.Select(q => new { q.Id, q.Name, q.IsMobile }) })));
app.MapGet("/tdapi/Queries/CriteriaForSavedQuery/{id:int}", (int id) => Locked(() =>
{
    var q = D.queries.FirstOrDefault(x => x.Id == id);
    if (q == null) return NotFound();
    // critValue: "id|name;" per value, a range as "from||to", dates as the app reads them.
    string Val(FieldDef f, string v) =>
        f.type == "datetime" && Data.TryDate(v, out var d) ? d.ToString(q.IsMobile ? "dd.MM.yyyy HH:mm:ss" : "dd.MM.yyyy", inv) : v;
    string Pairs(FieldDef f, string vals) => string.Concat(vals.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(v => v.Split('|')[0])
        .Select(v => f.type == "datetime" ? $"{Val(f, v)}|{Val(f, v)};" : $"{v}|{Data.Display(f, v)};"));
    var rows = q.criteria.Select(c => (c, f: D.Field(c.id))).Where(x => x.f != null).Select(x => new
    {
        critId = x.c.id, critName = x.f.name, critType = x.f.type, isDropDown = x.f.dropDown, isAjax = x.f.ajax,
        parentCritId = Data.CritId(x.f.group, q.dataAreaId.ToString(inv)), isSelectable = true, sort = x.f.sort, Operator = x.c.Operator,
        critValue = x.c.Operator == ">=<=" ? Pairs(x.f, x.c.valFrom) + "||" + Pairs(x.f, x.c.valTo) : Pairs(x.f, x.c.valFrom),
        Value = string.Join(";", x.c.valFrom.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(v => Data.Display(x.f, v.Split('|')[0])))
    });
    return Json(new { isEditable = true, Criterias = rows, NECriterias = Array.Empty<object>(), QueryId = q.Id });
}));
app.MapPost("/tdapi/Queries/SaveQueryWithOperators", async (HttpRequest r) =>
{
    var b = await Body(r);
    return Locked(() =>
    {
        var name = Str(b, "name") ?? "";
        var bar = name.IndexOf('|');
        var q = bar > 0 && int.TryParse(name[..bar], out var qid) ? D.queries.FirstOrDefault(x => x.Id == qid) : null;
        if (q != null) name = name[(bar + 1)..];
        if (name.Trim() == "") return Results.Text("0");
        if (q == null) D.queries.Add(q = new Query { Id = nextQueryId++, IsMobile = true });
        q.Name = name;
        q.dataAreaId = (int)Num(b, "dataAreaId");
        q.distance = (int)Num(b, "distance");
        q.criteria = Criteria(b);
        return Results.Text(q.Id.ToString(inv));
    });
});
app.MapGet("/tdapi/Queries/DeleteQuery/{id:int}", (int id) => Locked(() =>
    D.queries.RemoveAll(q => q.Id == id) == 0 ? NotFound() : Results.Ok()));

// ---------- details, own fields ----------
app.MapPost("/tdapi/Details/V1/Details", (string ids, HttpRequest r) => Locked(() =>
{
    var list = (ids ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(id => D.StoreById(id.Trim())).Where(s => s != null).Select(s =>
    {
        var basic = D.fields.Where(f => f.group == D.groups[0].no).OrderBy(f => f.sort).Select(f => new
        {
            fld_desc = f.name, fld_value = Data.Display(f, Data.Raw(s, f.no)), fld_expr = "", fld_order = f.sort, fld_categ = D.groups[0].name
        }).Append(new { fld_desc = "Photo URL", fld_value = s.photo, fld_expr = "", fld_order = 99, fld_categ = D.groups[0].name });
        var categories = D.fields.Where(f => f.group != D.groups[0].no).OrderBy(f => D.GroupOf(f).sort).ThenBy(f => f.sort).Select(f => new
        {
            categ_id = int.Parse(D.GroupOf(f).cat), fld_categ = D.GroupOf(f).name, fld_desc = f.name, fld_value = Data.Display(f, Data.Raw(s, f.no)), fld_helpsort = f.sort.ToString(inv)
        });
        var own = D.settings["OwnFieldItems"].AsArray().Select((o, i) => new
        {
            cind_cli_id = D.user.ClientID, cind_dbcli_id = s.TDLinx, sort = (i + 1).ToString(inv),
            ColValue = OwnDisplay(o, s.own.TryGetValue(Str(o, "id"), out var v) ? v : ""), ColName = Str(o, "id"), ColDesc = Str(o, "name"), ColType = Str(o, "type"), ColLength = 255
        });
        return new
        {
            Name = Data.Raw(s, 2), LegalName = s.legalName, FormattedAddress = Address(s), PhotoURL = s.photo, PicturePath = PicBase(r),
            HasCheckIns = D.checkins.Any(c => c.TDLinx == s.TDLinx), HasNotifications = D.notifications.Any(n => n.TDLinx == s.TDLinx),
            BasicData = basic, CategoriesData = categories, OwnData = own,
            CheckInData = CheckinsNewestFirst(c => c.TDLinx == s.TDLinx).Select(CheckinRow),
            OthersPictures = s.pictures.Select(p => new { PicPath = p })
        };
    }).ToList();
    return list.Count == 0 ? NotFound() : Json(list);
}));
app.MapPost("/tdapi/OwnFields/UpdateOwnFields", async (string TDLinx, HttpRequest r) =>
{
    var b = await Body(r);
    Console.WriteLine("OWN FIELDS: " + b?.ToJsonString());
    return Locked(() =>
    {
        var s = D.StoreById(TDLinx);
        if (s == null || Get(b, "Items") is not JsonArray items) return NotFound();
        foreach (var it in items)
        {
            var def = D.settings["OwnFieldItems"].AsArray().FirstOrDefault(o => Str(o, "id") == Str(it, "id") || Str(o, "name") == Str(it, "name"));
            if (def == null) continue;
            var value = Str(it, "value") ?? "";
            if (Str(def, "type") == "boolean" && value != "") value = value is "1" or "Yes" or "true" or "True" ? "1" : "0";
            if (Str(def, "type") == "date" && Data.TryDate(value, out var d)) value = d.ToString("yyyy-MM-dd", inv);
            if (value == "") s.own.Remove(Str(def, "id")); else s.own[Str(def, "id")] = value;
        }
        return Results.Ok();
    });
});
app.MapGet("/pictures/{name}", (string name) => Locked(() =>
    D.stores.Any(s => s.photo == name || s.pictures.Contains(name)) ? Results.Bytes(Convert.FromBase64String(D.picture), "image/png") : NotFound()));

// ---------- check-ins ----------
app.MapPost("/tdapi/Checkins/SaveCheckin", async (HttpRequest r) =>
{
    var b = await Body(r);
    return Locked(() =>
    {
        var c = new Checkin
        {
            TDLinx = Str(b, "TDLinx", "tdLinx"), Remark = (Str(b, "comment", "Remark", "Comments") ?? "").Trim(),
            // Kept as the backend's time (UTC+2), which the app turns into the phone's local time.
            localDateTime = DateTimeOffset.TryParse(Str(b, "checkinDateTime", "chkinLocaldatetime", "checkinDate", "LocalDatetime"), inv, DateTimeStyles.None, out var at)
                ? at.ToOffset(TimeSpan.FromHours(2)).ToString("yyyy-MM-ddTHH:mm:ss", inv) : DateTimeOffset.UtcNow.ToOffset(TimeSpan.FromHours(2)).ToString("yyyy-MM-ddTHH:mm:ss", inv),
            lat = Num(b, "latitude") != 0 ? Num(b, "latitude") : Num(b, "userLatitude"),
            lon = Num(b, "longitude") != 0 ? Num(b, "longitude") : Num(b, "userLongitude"), timeZone = Str(b, "timeZone") ?? ""
        };
        if (D.StoreById(c.TDLinx) == null) return NotFound();
        D.checkins.Add(c);
        return Results.Ok();
    });
});
app.MapGet("/tdapi/Checkins/CheckinHistoryByStore/{tdLinx}", (string tdLinx) => Locked(() =>
    D.StoreById(tdLinx) == null ? NotFound() : Json(CheckinsNewestFirst(c => c.TDLinx == tdLinx).Select(CheckinRow))));
// The stand-in has one user: every user id gets that user's check-ins.
app.MapGet("/tdapi/Checkins/CheckinHistoryByUser/{userId}", (string userId) => Locked(() =>
    Json(CheckinsNewestFirst(c => true).Select(CheckinRow))));

// ---------- hierarchies ----------
app.MapGet("/tdapi/Hierarchies/HierarchyTypes", () => Locked(() => Json(new { Items = D.hierarchyTypes })));
app.MapGet("/tdapi/Hierarchies/ContinueWith/{typeId:int}", (int typeId) => Locked(() =>
{
    var items = D.continueWith.Where(g => g.type == typeId).Select(g => new { g.groupId, g.groupName }).ToList();
    return items.Count == 0 ? NotFound() : Json(new { items });
}));
app.MapGet("/tdapi/Hierarchies/SubNodesByHierarchy/{tdLinx}/{typeId:int}", (string tdLinx, int typeId) => Locked(() =>
{
    var known = tdLinx == "00000000" || D.nodes.Any(n => n.id == tdLinx && n.type == typeId) || D.StoreById(tdLinx) != null;
    if (!known || D.hierarchyTypes.All(t => t.TypeId != typeId)) return NotFound();
    var items = D.nodes.Where(n => n.parent == tdLinx && n.type == typeId).OrderBy(n => n.name)
        .Select(n => new { TDLinx = n.id, CompanyName = n.name, CompanyTypeId = n.level })
        .Concat(D.stores.Where(s => s.hier.TryGetValue(typeId.ToString(), out var p) && p == tdLinx).OrderBy(s => Data.Raw(s, 2))
            .Select(s => new { TDLinx = s.TDLinx, CompanyName = Data.Raw(s, 2), CompanyTypeId = D.storeLevel }));
    return Json(new { Items = items });
}));
app.MapGet("/tdapi/Hierarchies/CompanyHierarchyLevels", (int typeId) => Locked(() =>
{
    var items = D.levels.Where(l => l.type == typeId).Select(l => new { l.LevelId, l.LevelName, l.LevelIcon }).ToList();
    return items.Count == 0 ? NotFound() : Json(new { Items = items });
}));
app.MapGet("/tdapi/Hierarchies/HierarchyLevelsUp/{tdLinx}", (string tdLinx) => Locked(() =>
{
    var s = D.StoreById(tdLinx);
    if (s == null) return NotFound();
    object Chain(List<Node> up, int i) => i < up.Count
        ? new { CompanyField = up[i].name, TypeIcon = up[i].level.ToString("00", inv), Hierarchy = new[] { Chain(up, i + 1) } }
        : new { CompanyField = Data.Raw(s, 2), TypeIcon = D.storeLevel.ToString("00", inv), Hierarchy = Array.Empty<object>() };
    var chains = D.hierarchyTypes.Select(t => D.Ancestors(s, t.TypeId)).Where(up => up.Count > 0).Select(up => Chain(up, 0));
    return Json(new { Name = Data.Raw(s, 2), Type = Data.Raw(s, 3), address = Address(s), StoreLatitude = s.lat, StoreLongitude = s.lon, Hierarchy = chains });
}));

// ---------- customer notifications ----------
app.MapGet("/tdapi/CustomerNotifications/CustomerNotificationsHistoryByUser/{userId}", (string userId) => Locked(() =>
    Json(D.notifications.OrderByDescending(n => n.NotifiedAt).Select(NotifModel))));
app.MapGet("/tdapi/CustomerNotifications/CustomerNotificationsHistoryByTDLinx/{tdLinx}", (string tdLinx) => Locked(() =>
    D.StoreById(tdLinx) == null ? NotFound() : Json(D.notifications.Where(n => n.TDLinx == tdLinx).OrderByDescending(n => n.NotifiedAt).Select(NotifModel))));
app.MapGet("/tdapi/CustomerNotifications/CustomerNotificationsById/{id}", (string id) => Locked(() =>
{
    var n = D.notifications.FirstOrDefault(x => x.Id == id);
    return n == null ? NotFound() : Json(NotifModel(n));
}));
// The user's open notification of the store, else the store's current values; fields (critIds) narrow the list.
app.MapPost("/tdapi/CustomerNotifications/CustomerNotificationFieldValues/{tdLinx}/{**fields}", (string tdLinx, string fields) => Locked(() =>
{
    var s = D.StoreById(tdLinx);
    if (s == null) return NotFound();
    var n = D.notifications.FirstOrDefault(x => x.TDLinx == tdLinx && x.Status == "open") ?? new Notification
    {
        Id = "", TDLinx = tdLinx, Status = "", NotifiedAt = "",
        fields = D.notificationFields.Select(nf => new NotifValue { critNo = nf.critNo, value = Data.Display(D.fields.First(f => f.no == nf.critNo), Data.Raw(s, nf.critNo)) }).ToList()
    };
    var model = NotifModel(n);
    var wanted = (fields ?? "").Split(new[] { ',', ';', '/' }, StringSplitOptions.RemoveEmptyEntries).Select(D.Field).Where(f => f != null).Select(f => f.no).ToList();
    if (wanted.Count > 0)
        model["fields"] = model["Table"] = NotifFields(new Notification { TDLinx = tdLinx, fields = n.fields.Where(v => wanted.Contains(v.critNo)).ToList() });
    return Json(model);
}));
app.MapGet("/tdapi/CustomerNotifications/CustomerNotificationMandatoryFieldValues/{tdLinx}", (string tdLinx) => Locked(() =>
{
    var s = D.StoreById(tdLinx);
    if (s == null) return NotFound();
    var all = new Notification { TDLinx = tdLinx, fields = D.notificationFields.Select(nf => new NotifValue { critNo = nf.critNo, value = Data.Display(D.fields.First(f => f.no == nf.critNo), Data.Raw(s, nf.critNo)) }).ToList() };
    return Json(new { Table = NotifFields(all) });
}));
app.MapGet("/tdapi/CustomerNotifications/CustomerNotificationDetails/{tdLinx}", (string tdLinx, bool? bWithOwnData, HttpRequest r) => Locked(() =>
{
    var s = D.StoreById(tdLinx);
    if (s == null) return NotFound();
    var area = D.Setting("dataAreaVal");
    var rows = D.fields.OrderBy(f => D.GroupOf(f).sort).ThenBy(f => f.sort).Select(f => new List<string> {
        D.GroupOf(f).cat, f.name, Data.Display(f, Data.Raw(s, f.no)), D.notificationFields.Any(nf => nf.critNo == f.no) ? Data.CritId(f.no, area) : "" }).ToList();
    if (bWithOwnData == true)
        rows.AddRange(D.settings["OwnFieldItems"].AsArray().Select(o => new List<string> {
            "23", Str(o, "name"), OwnDisplay(o, s.own.TryGetValue(Str(o, "id"), out var v) ? v : ""), "" }));
    return Json(new
    {
        ClassVars = new object[] {
            new { Name = Data.Raw(s, 2), LegalName = s.legalName, FormattedAddress = Address(s),
                  HasCheckIns = D.checkins.Any(c => c.TDLinx == tdLinx).ToString().ToLowerInvariant(),
                  HasNotifications = D.notifications.Any(n => n.TDLinx == tdLinx).ToString().ToLowerInvariant(),
                  PicturesPath = PicBase(r), PhotoURL = s.photo },
            new { Categories = rows } }
    });
}));
app.MapGet("/tdapi/CustomerNotifications/CustomerNotificationFields/{isNewRecord}", (string isNewRecord) => Locked(() =>
{
    var area = D.Setting("dataAreaVal");
    var defs = D.notificationFields.Select(nf => (nf, f: D.fields.First(f => f.no == nf.critNo))).ToList();
    var groups = D.groups.Where(g => defs.Any(d => d.f.group == g.no)).Select(g => new
    {
        critId = Data.CritId(g.no, area), critName = g.name, critType = "group", parentCritId = "", isDropDown = false, isAjax = false,
        isSelectable = false, sort = g.sort, isEnabled = true
    });
    var children = defs.Select(d => new
    {
        critId = Data.CritId(d.f.no, area), critName = d.f.name, critType = d.f.type, parentCritId = Data.CritId(d.f.group, area),
        isDropDown = d.f.dropDown, isAjax = d.f.ajax, isSelectable = true, sort = d.nf.sort, isEnabled = true
    });
    return Json(new { Items = groups.Concat(children) });
}));
app.MapPost("/tdapi/CustomerNotifications/UpdateCustomerNotification", async (string TDLinx, HttpRequest r) =>
{
    var b = await Body(r);
    return Locked(() =>
    {
        if (TDLinx != "00000000" && D.StoreById(TDLinx) == null) return NotFound();
        var n = TDLinx == "00000000" ? null : D.notifications.FirstOrDefault(x => x.TDLinx == TDLinx && x.Status == "open");
        if (n == null)
            D.notifications.Add(n = new Notification { Id = (nextNotifId++).ToString(inv), TDLinx = TDLinx, Status = "open", NotifiedAt = Now() });
        else
        {
            n.ChangedBy = D.user.UserName;
            n.changedAt = Now();
        }
        ApplyNotification(n, b);
        return Json(new { n.Id });
    });
});
app.MapPost("/tdapi/CustomerNotifications/UpdateCustomerNotificationById", async (string Id, HttpRequest r) =>
{
    var b = await Body(r);
    return Locked(() =>
    {
        var n = D.notifications.FirstOrDefault(x => x.Id == Id);
        if (n == null) return NotFound();
        n.ChangedBy = D.user.UserName;
        n.changedAt = Now();
        ApplyNotification(n, b);
        return Json(new { n.Id });
    });
});
// DeleteNotificationPicture//{pictureId}/{notificationId}/{TDLinx}
app.MapGet("/tdapi/CustomerNotifications/DeleteNotificationPicture/{**rest}", (string rest) => Locked(() =>
{
    var seg = Segments(rest).Where(x => x != "").ToList();
    if (seg.Count < 2) return NotFound();
    var n = D.notifications.FirstOrDefault(x => x.Id == seg[1]);
    return n == null || n.pictures.RemoveAll(p => p.id == seg[0]) == 0 ? NotFound() : Results.Ok();
}));

// ---------- documents, logs ----------
app.MapGet("/tdapi/TDApiDoc/{doc}/{lang}", (string doc, string lang) => Locked(() =>
{
    if (!D.documents.TryGetValue(doc, out var byLang)) return NotFound();
    return byLang.TryGetValue(lang, out var html) || byLang.TryGetValue(lang.Split('-')[0], out html) ? Json(html) : NotFound();
}));
app.MapPost("/tdapi/TDApiDoc/SaveLogs", async (HttpRequest r) =>
{
    var b = await Body(r);
    Console.WriteLine("LOG: " + b?.ToJsonString());
    return Locked(() => { D.logs.Add(b); return Results.Ok(); });
});

// ---------- places and reverse geocoding (BELTENEX_PLACES_URL) ----------
app.MapGet("/place/autocomplete/json", (string input) => Locked(() =>
{
    var hits = D.places.Where(p => !string.IsNullOrWhiteSpace(input) && p.description.Contains(input.Trim(), StringComparison.OrdinalIgnoreCase))
        .Select(p => new { description = p.description, id = p.place_id, place_id = p.place_id, reference = p.place_id }).ToList();
    return Json(new { status = hits.Count > 0 ? "OK" : "ZERO_RESULTS", predictions = hits });
}));
// Accepts placeid or place_id and ignores any key. A found place yields only name, place_id,
// formatted_address and geometry.location, far fewer fields than the Place Details service
// returns.
app.MapGet("/place/details/json", (string placeid, string place_id) => Locked(() =>
{
    var p = D.places.FirstOrDefault(x => x.place_id == (placeid ?? place_id));
    return p == null
        ? Json(new { status = "NOT_FOUND" })
        : Json(new { status = "OK", result = new { name = p.name, place_id = p.place_id, formatted_address = p.description, geometry = new { location = new { p.lat, p.lng } } } });
}));
// Unlike the Geocoding service, whose results carry address components, geometry, place ids and
// types, this returns at most two entries that hold only formatted_address. They are the nearest
// store's address and the nearest place's description, however far from the given point either
// lies.
app.MapGet("/geocode/json", (string latlng) => Locked(() =>
{
    var parts = (latlng ?? "").Split(',');
    if (parts.Length != 2 || !double.TryParse(parts[0], NumberStyles.Float, inv, out var lat) || !double.TryParse(parts[1], NumberStyles.Float, inv, out var lon))
        return Json(new { status = "INVALID_REQUEST", results = Array.Empty<object>() });
    var store = D.stores.OrderBy(s => Data.DistanceM(lat, lon, s.lat, s.lon)).FirstOrDefault();
    var place = D.places.OrderBy(p => Data.DistanceM(lat, lon, p.lat, p.lng)).FirstOrDefault();
    var results = new[] { store == null ? null : $"{Data.Raw(store, 5)}, {Data.Raw(store, 6)} {Data.Raw(store, 7)}, Österreich", place?.description }
        .Where(a => a != null).Select(a => new { formatted_address = a }).ToList();
    return Json(new { status = results.Count > 0 ? "OK" : "ZERO_RESULTS", results });
}));

app.Run();
