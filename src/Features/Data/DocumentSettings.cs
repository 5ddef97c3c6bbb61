/*
 * Per-document options for required entry fields and for backups; main category required and both
 * backup options default to on.
 */
namespace LorsaLio.LocalMoney.Features.Data
{
	public class DocumentSettings
	{
		public bool RecipientRequired { get; set; }
		public bool MainCategoryRequired { get; set; } = true;
		public bool SubCategoryRequired { get; set; }
		public bool BackupOnExit { get; set; } = true;
		public bool BackupKeepOldVersions { get; set; } = true;
		public string? BackupPath { get; set; }
	}
}
