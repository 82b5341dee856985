/*
 * Exposes a form's TabControl and its SqlParams to plugin tabs.
 */
using System.Windows.Forms;
using Db.Utils;

namespace BridaRioServiceCommon
{
    public interface IPluginForm
    {
        TabControl tab { get; }
        SqlParams cfg { get;  }
    }
}
