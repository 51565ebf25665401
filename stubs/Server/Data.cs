// Stand-in for the BelteNex backend's data (tdapi): the state loaded from data.json and the work
// done on it (field values, criteria with operators, distances, the hierarchy tree).
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace BelteNex.Server;

/// <summary>
/// Holds the state read from a JSON file with case-insensitive property names and answers queries
/// on it. Stores are filtered by data area, by criteria whose operators compare a store's raw field
/// values as numbers, dates, booleans or case-insensitive text, and by great-circle distance, then
/// sorted nearest first. Field values also become display texts and sorted pick lists, and a
/// store's hierarchy chain is walked upward through parent ids, starting from the store's entry for
/// each hierarchy type.
/// </summary>
public class User { public string UserID { get; set; } public string ClientID { get; set; } public string UserName { get; set; } public string Email { get; set; } }
public class DataArea { public string dataAreaId { get; set; } public string dataAreaName { get; set; } public int filterField { get; set; } public string filterValue { get; set; } }
public class Group { public int no { get; set; } public string name { get; set; } public string cat { get; set; } public int sort { get; set; } }
public class FieldDef { public int no { get; set; } public string name { get; set; } public string type { get; set; } public int group { get; set; } public bool dropDown { get; set; } public bool ajax { get; set; } public int sort { get; set; } }
public class NotifFieldDef { public int critNo { get; set; } public int sort { get; set; } }
public class HierType { public int TypeId { get; set; } public string TypeName { get; set; } public bool isDefault { get; set; } }
public class Level { public int type { get; set; } public int LevelId { get; set; } public string LevelName { get; set; } public string LevelIcon { get; set; } }
public class ContinueGroup { public int type { get; set; } public int groupId { get; set; } public string groupName { get; set; } public int filterField { get; set; } public string filterValue { get; set; } }
public class Node { public string id { get; set; } public string name { get; set; } public int type { get; set; } public int level { get; set; } public string parent { get; set; } }
public class Picture { public string id { get; set; } public string b64 { get; set; } }
public class NotifValue { public int critNo { get; set; } public string value { get; set; } }
public class Place { public string place_id { get; set; } public string name { get; set; } public string description { get; set; } public double lat { get; set; } public double lng { get; set; } }

public class Store
{
    public string TDLinx { get; set; }
    public double lat { get; set; }
    public double lon { get; set; }
    public string country { get; set; }
    public string legalName { get; set; }
    public Dictionary<string, string> values { get; set; } = new();
    public string photo { get; set; } = "";
    public List<string> pictures { get; set; } = new();
    public Dictionary<string, string> own { get; set; } = new();
    public Dictionary<string, string> hier { get; set; } = new();
}

public class Notification
{
    public string Id { get; set; }
    public string TDLinx { get; set; }
    public string Status { get; set; }
    public string NotifiedAt { get; set; }
    public string ChangedBy { get; set; } = "";
    public string changedAt { get; set; } = "";
    public string Comment { get; set; } = "";
    public string ReviewComment { get; set; } = "";
    public string GeoCode { get; set; } = "";
    public string CheckGeoCode { get; set; } = "";
    public List<Picture> pictures { get; set; } = new();
    public List<NotifValue> fields { get; set; } = new();
}

public class Checkin
{
    public string TDLinx { get; set; }
    public string Remark { get; set; }
    public string localDateTime { get; set; }
    public double lat { get; set; }
    public double lon { get; set; }
    public string timeZone { get; set; }
}

public class Criterion { public string id { get; set; } public string Operator { get; set; } public string valFrom { get; set; } public string valTo { get; set; } }

public class Query
{
    public int Id { get; set; }
    public string Name { get; set; }
    public bool IsMobile { get; set; }
    public int dataAreaId { get; set; }
    public int distance { get; set; }
    public List<Criterion> criteria { get; set; } = new();
}

public class Data
{
    public User user { get; set; }
    public string picture { get; set; }
    public List<DataArea> dataAreas { get; set; }
    public List<Group> groups { get; set; }
    public List<FieldDef> fields { get; set; }
    public List<int> defaultCriteria { get; set; }
    public List<NotifFieldDef> notificationFields { get; set; }
    public JsonObject settings { get; set; }
    public Dictionary<string, Dictionary<string, string>> icons { get; set; }
    public List<HierType> hierarchyTypes { get; set; }
    public List<Level> levels { get; set; }
    public int storeLevel { get; set; }
    public List<ContinueGroup> continueWith { get; set; }
    public List<Node> nodes { get; set; }
    public List<Store> stores { get; set; }
    public List<Notification> notifications { get; set; }
    public List<Checkin> checkins { get; set; }
    public List<Query> queries { get; set; }
    public Dictionary<string, Dictionary<string, string>> documents { get; set; }
    public List<Place> places { get; set; }
    public List<JsonNode> logs { get; } = new();

    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly string[] DateFormats = { "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd HH:mm:ss", "dd.MM.yyyy HH:mm:ss", "dd.MM.yyyy", "dd.MM.yyyy HH:mm", "MM/dd/yyyy HH:mm:ss", "MM/dd/yyyy" };

    public static Data Load(string path) =>
        JsonSerializer.Deserialize<Data>(File.ReadAllText(path), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

    public string Setting(string name) => settings[name]?.ToString() ?? "";

    // Criterion ids look like "3|1409|1": field number, data area, 1.
    public FieldDef Field(string critId) =>
        int.TryParse(critId?.Split('|')[0], out var no) ? fields.FirstOrDefault(f => f.no == no) : null;
    public Group GroupOf(FieldDef f) => groups.First(g => g.no == f.group);
    public static string CritId(int no, string area) => $"{no}|{area}|1";

    public static string Raw(Store s, int no) => s.values.TryGetValue(no.ToString(), out var v) ? v ?? "" : "";
    public static string Display(FieldDef f, string raw)
    {
        if (raw == "") return "";
        if (f.type == "boolean") return raw == "1" ? "Yes" : "No";
        if (f.type == "datetime" && TryDate(raw, out var d)) return d.ToString("dd.MM.yyyy", Inv);
        return raw;
    }

    // A date as written, its clock time kept even when an offset is given.
    public static bool TryDate(string s, out DateTime d)
    {
        if (DateTime.TryParseExact(s?.Trim(), DateFormats, Inv, DateTimeStyles.None, out d)) return true;
        var ok = DateTimeOffset.TryParse(s, Inv, DateTimeStyles.None, out var o);
        d = o.DateTime;
        return ok;
    }

    public Store StoreById(string tdLinx) => stores.FirstOrDefault(s => s.TDLinx == tdLinx);

    public DataArea Area(string id) => dataAreas.FirstOrDefault(a => a.dataAreaId == id);
    public IEnumerable<Store> InArea(string areaId)
    {
        var a = Area(areaId);
        return a == null || a.filterField == 0 ? stores : stores.Where(s => Raw(s, a.filterField) == a.filterValue);
    }

    public static double DistanceM(double lat1, double lon1, double lat2, double lon2)
    {
        double r(double x) => x * Math.PI / 180;
        var h = Math.Pow(Math.Sin(r(lat2 - lat1) / 2), 2) + Math.Cos(r(lat1)) * Math.Cos(r(lat2)) * Math.Pow(Math.Sin(r(lon2 - lon1) / 2), 2);
        return 2 * 6371000 * Math.Asin(Math.Sqrt(h));
    }

    // One criterion with its operator against a store's value; valFrom may hold several values
    // separated by ';', each possibly "id|name".
    public bool Matches(Store s, Criterion c)
    {
        var f = Field(c.id);
        if (f == null) return true;
        var v = Raw(s, f.no);
        var op = c.Operator?.Trim() ?? "=";
        var tokens = (c.valFrom ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries).Select(t => t.Split('|')[0].Trim()).Where(t => t != "").ToList();
        int Cmp(string a, string b)
        {
            if (f.type == "number" && double.TryParse(a, NumberStyles.Float, Inv, out var x) && double.TryParse(b, NumberStyles.Float, Inv, out var y)) return x.CompareTo(y);
            if (f.type == "datetime" && TryDate(a, out var d1) && TryDate(b, out var d2)) return d1.Date.CompareTo(d2.Date);
            if (f.type == "boolean") return Bool(a).CompareTo(Bool(b));
            return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
        }
        bool AnyEqual() => tokens.Any(t => v != "" && Cmp(v, t) == 0);
        switch (op.ToLowerInvariant())
        {
            case "isempty": case "isnull": return v == "";
            case "isfilled": case "isnotnull": return v != "";
            case "=true": return Bool(v);
            case "=false": return !Bool(v);
            case "like": case "contains": return tokens.Any(t => Like(v, t));
            case "notlike": return !tokens.Any(t => Like(v, t));
            case "startswith": return tokens.Any(t => v.StartsWith(t.Trim('%', '*'), StringComparison.OrdinalIgnoreCase));
            case "<>": case "!=": return !AnyEqual();
            case ">": return v != "" && tokens.Count > 0 && Cmp(v, tokens[0]) > 0;
            case "<": return v != "" && tokens.Count > 0 && Cmp(v, tokens[0]) < 0;
            case ">=": return v != "" && tokens.Count > 0 && Cmp(v, tokens[0]) >= 0;
            case "<=": return v != "" && tokens.Count > 0 && Cmp(v, tokens[0]) <= 0;
            case ">=<=":
                var to = (c.valTo ?? "").Split('|')[0].Trim(';', ' ');
                return v != "" && tokens.Count > 0 && Cmp(v, tokens[0]) >= 0 && (to == "" || Cmp(v, to) <= 0);
            default: return AnyEqual();
        }
    }

    static bool Bool(string v) => v is "1" or "true" or "True" or "Yes" or "yes";
    static bool Like(string v, string pattern)
    {
        var parts = pattern.Split('%', '*');
        var at = 0;
        foreach (var p in parts.Where(p => p != ""))
        {
            var i = v.IndexOf(p, at, StringComparison.OrdinalIgnoreCase);
            if (i < 0) return false;
            at = i + p.Length;
        }
        return true;
    }

    // Stores found by a search: data area, distance in km from the point (0 = any), every criterion.
    public List<(Store s, double m)> Search(double lat, double lon, double distanceKm, string areaId, IEnumerable<Criterion> criteria) =>
        InArea(areaId)
            .Where(s => (criteria ?? Enumerable.Empty<Criterion>()).All(c => Matches(s, c)))
            .Select(s => (s, m: DistanceM(lat, lon, s.lat, s.lon)))
            .Where(x => distanceKm <= 0 || x.m <= distanceKm * 1000)
            .OrderBy(x => x.m).ToList();

    // The map-legend icon for the store's value of the legend field, "00" when none is set.
    public string IconType(Store s)
    {
        var f = Field(Setting("mapLegendCritId"));
        return f != null && icons.TryGetValue(f.no.ToString(), out var m) && m.TryGetValue(Raw(s, f.no), out var img) && img != "" ? img : "00";
    }

    // The distinct values of a field among the given stores, as pick-list entries.
    public List<Dictionary<string, string>> Values(FieldDef f, IEnumerable<Store> within, string search = "")
    {
        var vals = within.Select(s => Raw(s, f.no)).Where(v => v != "").Distinct()
            .Where(v => string.IsNullOrEmpty(search) || PickDisplay(f, v).Contains(search, StringComparison.OrdinalIgnoreCase));
        vals = f.type switch
        {
            "number" => vals.OrderBy(v => double.TryParse(v, NumberStyles.Float, Inv, out var d) ? d : 0),
            "datetime" => vals.OrderBy(v => TryDate(v, out var d) ? d : DateTime.MinValue),
            _ => vals.OrderBy(v => v, StringComparer.OrdinalIgnoreCase),
        };
        return vals.Select(v => new Dictionary<string, string> { ["picklistId"] = v, ["picklistValue"] = PickDisplay(f, v) }).ToList();
    }
    static string PickDisplay(FieldDef f, string raw) =>
        f.type == "datetime" && TryDate(raw, out var d) ? d.ToString("dd.MM.yyyy HH:mm:ss", Inv) : Display(f, raw);

    // Hierarchy: the company nodes above a store in one hierarchy type, top first.
    public List<Node> Ancestors(Store s, int type)
    {
        var chain = new List<Node>();
        var id = s.hier.TryGetValue(type.ToString(), out var p) ? p : null;
        while (id != null && id != "00000000")
        {
            var n = nodes.FirstOrDefault(x => x.id == id && x.type == type);
            if (n == null) break;
            chain.Insert(0, n);
            id = n.parent;
        }
        return chain;
    }

    public bool IsUnder(Store s, string nodeId) =>
        s.TDLinx == nodeId || hierarchyTypes.Any(t => Ancestors(s, t.TypeId).Any(n => n.id == nodeId));
}
