/*
 * Thrown when the accounts file at Path is already open in another window.
 */
namespace LorsaLio.LocalMoney.Features.Data
{
	public class DocumentOpenElsewhereException : Exception
	{
		public DocumentOpenElsewhereException(string path) : base("The accounts file is open in another window.")
		{
			Path = path;
		}
		public string Path { get; }
	}
}
