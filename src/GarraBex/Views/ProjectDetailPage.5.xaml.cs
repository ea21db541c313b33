using System.ComponentModel;
using Microsoft.Maui.Controls;

namespace GarraBex.Views
{
    [QueryProperty(nameof(ProjectIdQuery), "projectId")]
    [QueryProperty(nameof(ModeQuery), "mode")]
    public partial class ProjectDetailPage : ContentPage, INotifyPropertyChanged
    {
    }
}
