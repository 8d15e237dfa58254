/*
 * Declares a view raising SendClick with a survey and PostponeClick with a time, plus a factory
 * building one view per survey.
 */
using Fiddler;
using App.Models;

using System;

namespace App.Dialogs
{
    internal interface IAlertView
    {
        event EventHandler<SurveyDefinition> SendClick;

        event EventHandler<DateTime> PostponeClick;

        void Display();

        void Close();
    }

    internal interface IAlertViewFactory
    {
        IAlertView CreateView(SurveyDefinition survey);
    }
}
