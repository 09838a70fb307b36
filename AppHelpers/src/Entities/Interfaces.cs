/*
 * Declares contracts for a view that shows loading state, runs actions on its UI thread, supplies
 * configuration and handles errors, and for connection checks.
 */
using System;
using System.Threading.Tasks;
using App.Helpers.Settings;

namespace App.Helpers.Entities
{
    public interface IBaseView
    {
        void ShowLoading();
        void HideLoading();
        void ExecuteOnUIThread(Action action);

        Task<ApplicationConfiguration> GetConfig();

        void HandleError(Exception ex);
    }

    public interface IConnectionValidation
    {
        bool ValidateInternetConnection();
    }
}
