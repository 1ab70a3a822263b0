using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EllaDex.Services;
using EllaDex.Data;
using System.Windows;
using System; // pour Action
using System.Text; // pour StringBuilder
using System.Linq; // pour Any(), OrderBy, Sum et autres extensions LINQ

namespace EllaDex.ViewModels
{
    /// <summary>
    /// Common base giving every view model ObservableObject change notification. It adds nothing
    /// itself.
    /// </summary>
    public abstract class BaseViewModel : ObservableObject
    {
        protected BaseViewModel()
        {
        }
    }
}
