/*
 * Contract for controls that are set up with a plugin context and bound.
 */
using System.Windows.Forms;

using PluginInterface;

namespace Utils
{
    public interface IUserControl
    {       
        void Bind();

        void Setup(CPluginContext context);       
    }
}
