// Stand-in for Prism (Prism.Common: ParametersBase) because Prism is not served here.
using System.Collections;
using System.ComponentModel;
using System.Globalization;

namespace Prism.Common;

/// <summary>Ordered key/value store shared by DialogParameters and NavigationParameters. Keys are compared ordinally; Add keeps duplicates, lookups return the first match.</summary>
public abstract class ParametersBase : IEnumerable<KeyValuePair<string, object>>
{
    private readonly List<KeyValuePair<string, object>> _entries = new();

    public int Count => _entries.Count;
    public IEnumerable<string> Keys => _entries.Select(e => e.Key).Distinct(StringComparer.Ordinal).ToList();

    public object this[string key]
    {
        get => TryFind(key, out var value) ? value : null;
        set
        {
            ArgumentNullException.ThrowIfNull(key);
            var index = _entries.FindIndex(e => e.Key == key);
            if (index >= 0) _entries[index] = new(key, value);
            else _entries.Add(new(key, value));
        }
    }

    public void Add(string key, object value)
    {
        ArgumentNullException.ThrowIfNull(key);
        _entries.Add(new(key, value));
    }

    public bool ContainsKey(string key) => _entries.Exists(e => e.Key == key);

    /// <summary>Value converted to <typeparamref name="T"/>, or default(T) when the key is absent or null.</summary>
    public T GetValue<T>(string key) => TryFind(key, out var value) ? Convert<T>(value) : default;

    public bool TryGetValue<T>(string key, out T value)
    {
        if (TryFind(key, out var raw))
        {
            value = Convert<T>(raw);
            return true;
        }
        value = default;
        return false;
    }

    public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    private bool TryFind(string key, out object value)
    {
        var index = _entries.FindIndex(e => e.Key == key);
        value = index >= 0 ? _entries[index].Value : null;
        return index >= 0;
    }

    private static T Convert<T>(object value)
    {
        if (value is null) return default;
        if (value is T typed) return typed;
        var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
        if (target.IsEnum)
        {
            return value is string name
                ? (T)Enum.Parse(target, name, ignoreCase: true)
                : (T)Enum.ToObject(target, value);
        }
        var converter = TypeDescriptor.GetConverter(target);
        if (converter.CanConvertFrom(value.GetType()))
            return (T)converter.ConvertFrom(null, CultureInfo.InvariantCulture, value);
        if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
            return (T)System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        throw new InvalidCastException($"Parameter value of type {value.GetType()} cannot be converted to {typeof(T)}.");
    }
}
