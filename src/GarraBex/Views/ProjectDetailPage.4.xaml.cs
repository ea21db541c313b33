using System.ComponentModel;
using System.Net.Http.Json;
using System.Text.Json;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using Telerik.Maui.Controls;
using GarraBex.Services;
using NativeMedia;
using GarraBex.Models;
using GarraBex.ViewModels;
using GarraBex.Views;

namespace GarraBex.Views;

[QueryProperty(nameof(ProjectIdQuery), "projectId")]
[QueryProperty(nameof(ModeQuery), "mode")]
public partial class ProjectDetailPage : ContentPage, INotifyPropertyChanged
{
    private sealed partial class hf
    {
    }
}
