using System;
using System.Reflection;
using System.Windows.Forms;

namespace NorsaRiaUpdate
{
    /// <summary>
    /// What NorsaRiaUpdater needs to know of the program it updates.
    /// </summary>
    public interface IUpdatable
    {
        string ApplicationName { get; }
        Assembly ApplicationAssembly { get; }
        Uri UpdateXmlLocation { get; }
        Form ContextForm { get; }
    }
}
