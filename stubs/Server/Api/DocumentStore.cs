// Stand-in for the backend web API's data: a plain in-memory store of JSON documents kept under
// their routes. A route holding an array is a collection; "collection/{id}" is one of its items.
// A seed entry { "$ref": "route" } makes its route (and its items) the document at that route, so
// the backend's several views of one collection read and write the same data; nested in a
// document, it stands for the document at that route.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace StubServer.Api;

public sealed class DocumentStore
{
    public static readonly JsonDocumentOptions ReadOptions = new()
    {
        CommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true
    };

    private readonly object _gate = new();
    private readonly Dictionary<string, JsonNode> _documents = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, string> _aliases = new(StringComparer.OrdinalIgnoreCase);

    public static string Normalize(string route) => route.Trim().Trim('/');

    /// <summary>The route a { "$ref": "route" } body names, or null for any other body.</summary>
    public static string? Reference(JsonNode? body) =>
        body is JsonObject { Count: 1 } o && o["$ref"] is JsonValue v && v.TryGetValue<string>(out var target) ? Normalize(target) : null;

    /// <summary>The route a request reads and writes: an alias, or an item of one, goes to its target.</summary>
    private string Resolve(string route)
    {
        route = Normalize(route);
        if (_aliases.TryGetValue(route, out var target))
        {
            return target;
        }

        var slash = route.LastIndexOf('/');
        return slash > 0 && _aliases.TryGetValue(route[..slash], out var parent) ? parent + route[slash..] : route;
    }

    /// <summary>Keeps a document as given (a seed entry): arrays become collections.</summary>
    public void Seed(string route, JsonNode body)
    {
        lock (_gate)
        {
            if (Reference(body) is { } target)
            {
                _aliases[Normalize(route)] = target;
                return;
            }

            if (body is JsonArray array)
            {
                foreach (var item in array.OfType<JsonObject>())
                {
                    if (HasEmptyId(item))
                    {
                        AssignId(item, array);
                    }
                }
            }

            _documents[Normalize(route)] = body;
        }
    }

    /// <summary>The document at the route, or the item of the collection one level up.</summary>
    public JsonNode? Get(string route)
    {
        lock (_gate)
        {
            route = Resolve(route);
            if (_documents.TryGetValue(route, out var document))
            {
                return Expand(document.DeepClone());
            }

            return FindItem(route, out var collection, out var index) ? collection![index]!.DeepClone() : null;
        }
    }

    /// <summary>
    /// A POST: an object is added to the collection at the route (made when missing) with an id
    /// where its id is empty; an array adds each of its objects. A route holding a single object
    /// document is replaced.
    /// </summary>
    public JsonNode Post(string route, JsonNode body)
    {
        lock (_gate)
        {
            route = Resolve(route);
            _documents.TryGetValue(route, out var existing);
            if (existing is not null and not JsonArray)
            {
                _documents[route] = body.DeepClone();
                return body;
            }

            var collection = existing as JsonArray ?? new JsonArray();
            _documents[route] = collection;
            var items = body is JsonArray array ? array.ToList() : [body];
            foreach (var item in items)
            {
                if (item is JsonObject obj && HasEmptyId(obj))
                {
                    AssignId(obj, collection);
                }

                collection.Add(item?.DeepClone());
            }

            return body;
        }
    }

    /// <summary>
    /// A PUT: an item route (the route one level up is a collection, or the last segment is an id)
    /// replaces or adds that item, with the route's id where the body's id is empty; any other route
    /// keeps the body as its document. A PATCH (merge) copies the body's fields over the kept ones.
    /// </summary>
    public JsonNode Put(string route, JsonNode body, bool merge)
    {
        lock (_gate)
        {
            route = Resolve(route);
            var slash = route.LastIndexOf('/');
            var parent = slash > 0 ? route[..slash] : string.Empty;
            var lastSegment = route[(slash + 1)..];
            _documents.TryGetValue(parent, out var parentDocument);
            var isItem = body is JsonObject && !_documents.ContainsKey(route) && parent.Length > 0 &&
                         (parentDocument is JsonArray || (parentDocument is null && LooksLikeId(lastSegment)));

            if (!isItem)
            {
                if (merge && _documents.TryGetValue(route, out var kept) && kept is JsonObject keptObject && body is JsonObject patch)
                {
                    body = Merge(keptObject, patch);
                }

                _documents[route] = body.DeepClone();
                return body;
            }

            var collection = parentDocument as JsonArray ?? new JsonArray();
            _documents[parent] = collection;
            var item = (JsonObject)body;
            if (HasEmptyId(item))
            {
                SetId(item, lastSegment);
            }

            var index = IndexOf(collection, lastSegment);
            if (index >= 0)
            {
                if (merge && collection[index] is JsonObject keptItem)
                {
                    item = Merge(keptItem, item);
                }

                collection[index] = item.DeepClone();
            }
            else
            {
                collection.Add(item.DeepClone());
            }

            return item;
        }
    }

    /// <summary>Removes the document, or the item from its collection; false when neither is kept.</summary>
    public bool Delete(string route)
    {
        lock (_gate)
        {
            route = Resolve(route);
            if (_documents.Remove(route))
            {
                return true;
            }

            if (FindItem(route, out var collection, out var index))
            {
                collection!.RemoveAt(index);
                return true;
            }

            return false;
        }
    }

    public IReadOnlyList<string> Routes()
    {
        lock (_gate)
        {
            return _documents.Keys.OrderBy(k => k, StringComparer.OrdinalIgnoreCase).ToList();
        }
    }

    /// <summary>A document's nested { "$ref": "route" } objects stand for the documents at those routes.</summary>
    private JsonNode Expand(JsonNode node)
    {
        var children = node switch { JsonObject o => o.Select(p => p.Value), JsonArray a => a, _ => [] };
        foreach (var child in children.OfType<JsonNode>().ToList())
        {
            if (Reference(child) is { } target && _documents.TryGetValue(Resolve(target), out var referenced))
            {
                child.ReplaceWith(referenced.DeepClone());
            }
            else
            {
                Expand(child);
            }
        }

        return node;
    }

    private bool FindItem(string route, out JsonArray? collection, out int index)
    {
        collection = null;
        index = -1;
        var slash = route.LastIndexOf('/');
        if (slash <= 0 || !_documents.TryGetValue(route[..slash], out var parent) || parent is not JsonArray array)
        {
            return false;
        }

        collection = array;
        index = IndexOf(array, route[(slash + 1)..]);
        return index >= 0;
    }

    private static int IndexOf(JsonArray collection, string id)
    {
        for (var i = 0; i < collection.Count; i++)
        {
            if (collection[i] is JsonObject item && IdText(item) is { } itemId &&
                string.Equals(itemId, id, StringComparison.OrdinalIgnoreCase))
            {
                return i;
            }
        }

        return -1;
    }

    private static string? IdKey(JsonObject item) =>
        item.Select(p => p.Key).FirstOrDefault(k => string.Equals(k, "id", StringComparison.OrdinalIgnoreCase));

    private static string? IdText(JsonObject item) =>
        IdKey(item) is { } key && item[key] is JsonValue value ? value.ToString() : null;

    private static bool HasEmptyId(JsonObject item)
    {
        if (IdKey(item) is not { } key)
        {
            return true;
        }

        return item[key] switch
        {
            null => true,
            JsonValue v when v.TryGetValue<string>(out var s) => string.IsNullOrEmpty(s) || (Guid.TryParse(s, out var g) && g == Guid.Empty),
            JsonValue v when v.TryGetValue<long>(out var n) => n == 0,
            _ => false
        };
    }

    /// <summary>A number id becomes the highest in the collection plus one; any other a new GUID.</summary>
    private static void AssignId(JsonObject item, JsonArray collection)
    {
        var key = IdKey(item) ?? "id";
        if (item[key] is JsonValue v && v.TryGetValue<long>(out _))
        {
            var highest = collection.OfType<JsonObject>()
                .Select(o => IdKey(o) is { } k && o[k] is JsonValue n && n.TryGetValue<long>(out var x) ? x : 0)
                .DefaultIfEmpty(0).Max();
            item[key] = highest + 1;
        }
        else
        {
            item[key] = Guid.NewGuid().ToString();
        }
    }

    private static void SetId(JsonObject item, string id)
    {
        var key = IdKey(item) ?? "id";
        item[key] = item[key] is JsonValue v && v.TryGetValue<long>(out _) && long.TryParse(id, out var n)
            ? JsonValue.Create(n)
            : JsonValue.Create(id);
    }

    private static bool LooksLikeId(string segment) => Guid.TryParse(segment, out _) || long.TryParse(segment, out _);

    /// <summary>The patch's fields over the kept ones; a listed item that carries a kept item's id merges into it.</summary>
    private static JsonObject Merge(JsonObject kept, JsonObject patch)
    {
        var merged = (JsonObject)kept.DeepClone();
        foreach (var (name, value) in patch)
        {
            merged[name] = value is JsonArray list && merged[name] is JsonArray keptList
                ? new JsonArray(list.Select(i => i is JsonObject item && IdText(item) is { } id &&
                                                 keptList.OfType<JsonObject>().FirstOrDefault(k => string.Equals(IdText(k), id, StringComparison.OrdinalIgnoreCase)) is { } keptItem
                    ? Merge(keptItem, item)
                    : i?.DeepClone()).ToArray())
                : value?.DeepClone();
        }

        return merged;
    }
}
