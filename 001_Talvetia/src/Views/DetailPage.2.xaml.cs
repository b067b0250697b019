using TalveTia.Controls;
using TalveTia.Model;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using TalveTia.Extensions;
using Xamarin.Forms.Xaml;

namespace TalveTia.Views
{
    public partial class DetailPage : BaseContentPage
    {
    }
}
