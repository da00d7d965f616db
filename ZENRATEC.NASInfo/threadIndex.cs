/*
 * Holds one shared, reassignable flag, runIndex, initially true.
 */
using System.Windows.Forms;

namespace ZENRATEC.NASInfo
{
    public class threadIndex
    {
        public static bool runIndex = true;
    }
}
