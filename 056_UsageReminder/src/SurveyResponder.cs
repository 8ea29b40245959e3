/*
 * Handles the daily event by sending a survey notification through SurveyToastAgent on a
 * thread-pool thread; any exception it throws surfaces through the returned task.
 */
using System;
using System.Threading.Tasks;
using UsageReminder.Services;

namespace UsageReminder
{
    public class SurveyResponder
    {
        private readonly SurveyToastAgent surveyToastAgent;
        public SurveyResponder()
        {
            this.surveyToastAgent = new SurveyToastAgent(); ;
        }

        public async Task RespondToDailyEventAsync()
        {
            await Task.Run(() =>
            {
                this.surveyToastAgent.SendNotification();
            });
        }
    }
}
