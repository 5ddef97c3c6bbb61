namespace LorsaLio.LocalMoney.ViewModels;

/// <summary>
/// What a native Open or Browse dialog returned; Value is null when the user cancelled.
/// </summary>
public class OpenResultData<T>
{
    public T? Value { get; set; }

    public OpenResultData(T? value)
    {
        Value = value;
    }
}
