using CommunityToolkit.Mvvm.ComponentModel;
using GarraBex.Models;
using GarraBex.Services;
using GarraBex.ViewModels;
using System.ComponentModel;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;

namespace GarraBex.Views;

[QueryProperty(nameof(ProjectIdQuery), "projectId")]
[QueryProperty(nameof(ModeQuery), "mode")]
public partial class ProjectDetailPage : ContentPage, INotifyPropertyChanged
{
}
