/*
 * An empty ContentView with no content or behaviour of its own.
 */
using Xamarin.Forms;

namespace NorroTec.Core.View
{
    public class ProgressBarView : ContentView
    {
        public ProgressBarView()
        {

        }
    }
}
