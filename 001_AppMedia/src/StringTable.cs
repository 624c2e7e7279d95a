/// <summary>
/// The program's hidden strings, read by number. Their data is not part of this source, so every
/// id gives the placeholder "&lt;string N&gt;".
/// </summary>
public static class StringTable {
    public static string Get(int id) {
        return "<string " + id + ">";
    }

    public static string GetString(int id) {
        return Get(id);
    }
}
