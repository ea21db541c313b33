using System.ComponentModel;
using Microsoft.Maui.Controls;
using GarraBex.Models;
using GarraBex.Services;
using CommunityToolkit.Mvvm.Input;
using GarraBex.Controls;

namespace GarraBex.Views;

[QueryProperty(nameof(ProjectIdQuery), "projectId")]
[QueryProperty(nameof(ModeQuery), "mode")]
public partial class ProjectDetailPage : ContentPage, INotifyPropertyChanged
{
    private sealed partial class hd
    {
    }
}
