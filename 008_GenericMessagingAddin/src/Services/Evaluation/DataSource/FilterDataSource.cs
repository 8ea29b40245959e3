using System;
using System.Collections.Generic;
using Evritra.VantageService.Utilities.Jsonlogic;
using Evritra.VantageService.Utilities.Jsonlogic.Model;
using GenericMessagingAddin.Services.Repositories.Transaction;
using Newtonsoft.Json.Linq;

namespace GenericMessagingAddin.Services.Evaluation.DataSource
{
    /// <summary>
    /// The facts a message's rules are evaluated against: this machine's facts for the plain
    /// JsonLogic operators, and the message, its history and the OOBE date for the custom
    /// operators of RulesEvaluationAgent, which read them by name (GetValueByName).
    /// </summary>
    public class FilterDataSource : IEvritraFilterDataProvidor
    {
        public Guid MessageId { get; set; }
        public IEnumerable<TransactionItem> MessageHistory { get; set; }
        public DateTimeOffset OobeDateTime { get; set; }
        public string MessageCreateDate { get; set; }
        public IMessageTransactionAgent TransactionAgent { get; set; }

        public JObject GetFilterData()
        {
            var data = new FilterData(this);
            data.Merge(new DefaultFilterData().GetFilterData());
            return data;
        }
    }
}
