using CommunityToolkit.Maui.Core.Primitives;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Controls;
using GarraBex.Services;
using System.ComponentModel;
using Telerik.Maui.Controls.DataGrid;
using Telerik.Maui.Controls.Primitives.DataControls;
using InventoryProject = GarraBex.Models.Project;

namespace GarraBex.Views
{
    [QueryProperty(nameof(ProjectIdQuery), "projectId")]
    [QueryProperty(nameof(ModeQuery), "mode")]
    public partial class ProjectDetailPage : ContentPage, INotifyPropertyChanged
    {
        private sealed partial class hb
        {
            /// <summary>
            /// Sets no state, so every field of a new instance keeps its default value until
            /// something else assigns it.
            /// </summary>
            public hb()
            {
            }
        }
    }
}
