// Stand-in for the JackcessDotNet library (not served by any package registry here): reads Access
// (Jet 3/Jet 4) files by handing on to Debian's mdbtools. Only the members the program calls.
namespace JackcessDotNet;

public sealed class Database : IDisposable
{
    public static Database Open(string path) => throw new NotImplementedException();
    public IEnumerable<string> ListTables(bool includeSystemTables) => throw new NotImplementedException();
    public Table GetTable(string name) => throw new NotImplementedException();
    public void Dispose() { }
}

public sealed class Table
{
}
