/*
 * Contract for a plugin tab that can be shown or hidden and that loads and saves its configuration
 * for a BridarioConnection.
 */
using Helpers;

namespace BridaRioServiceCommon
{
    public interface IPluginTab
    {
        bool ShowTab { get; set; }
        void MoveTabPages(IPluginForm fm);
        void SetConfig();
        void LoadConfig(BridarioConnection bridarioConnection);
        void SaveConfig(BridarioConnection bridarioConnection);
    }
}
