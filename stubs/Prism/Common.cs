// Stand-in for Prism (Prism.Common: ParametersBase) because Prism is not served here.
using System.Collections;

namespace Prism.Common;

/// <summary>Ordered key/value store shared by DialogParameters and NavigationParameters. Keys are compared ordinally; Add keeps duplicates, lookups return the first match.</summary>
public abstract class ParametersBase : IEnumerable<KeyValuePair<string, object>>
{
    private readonly List<KeyValuePair<string, object>> _entries = new();

    public void Add(string key, object value)
    {
        ArgumentNullException.ThrowIfNull(key);
        _entries.Add(new(key, value));
    }

    public bool ContainsKey(string key) => _entries.Exists(e => e.Key == key);

    /// <summary>The value added under <paramref name="key"/> as <typeparamref name="T"/>, or default(T) when the key is absent or null.</summary>
    public T GetValue<T>(string key)
    {
        var index = _entries.FindIndex(e => e.Key == key);
        return index >= 0 && _entries[index].Value is not null ? (T)_entries[index].Value : default;
    }

    public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
