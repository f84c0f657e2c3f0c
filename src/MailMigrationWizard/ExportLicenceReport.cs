namespace MailMigrationWizard
{
    /// <summary>
    /// One row of the licence details report (workspace\LicenseDetails_Report.csv).
    /// </summary>
    class ExportLicenceReport
    {
        public string FileName { get; set; }

        public string FileID { get; set; }

        public string Date { get; set; }

        public string Status { get; set; }
    }
}
