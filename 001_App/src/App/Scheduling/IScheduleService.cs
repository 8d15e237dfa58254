/*
 * Declares survey scheduling: record a time, test whether a time is due, load the pending survey
 * asynchronously and mark one done.
 */
using Fiddler;
using App.Dialogs;
using App.Interop;
using App.Models;
using System;
using System.Threading.Tasks;

namespace App.Scheduling
{
    internal interface IScheduleService
    {
        void Schedule(DateTime time);

        bool IsDue(DateTime time);

        Task<SurveyDefinition> LoadPending();

        Task MarkDone(SurveyDefinition survey);
    }
}
