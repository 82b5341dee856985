// Stand-in for FastReport's environment settings (see Report.cs): only the members
// LetiltasKarton sets. They are the environment's, so every EnvironmentSettings shares them;
// Show() titles its window with PreviewSettings.Text. The look (UIStyle, UseRibbonUI, the
// buttons) and ShowProgress change nothing in this plain window.
using System;

namespace FastReport
{
    public class EnvironmentSettings
    {
        internal static readonly PreviewSettings Preview = new PreviewSettings();
        static readonly ReportSettings report = new ReportSettings();

        public Utils.UIStyle UIStyle { get; set; }
        public bool UseRibbonUI { get; set; }
        public ReportSettings ReportSettings => report;
        public PreviewSettings PreviewSettings => Preview;
    }

    public class ReportSettings
    {
        public bool ShowProgress { get; set; }
    }

    public class PreviewSettings
    {
        public PreviewButtons Buttons { get; set; }
        public string Text { get; set; }
    }

    [Flags]
    public enum PreviewButtons { Print = 1, Zoom = 2, Navigator = 4, Close = 8 }
}

namespace FastReport.Utils
{
    public enum UIStyle { Office2007Blue }
}
