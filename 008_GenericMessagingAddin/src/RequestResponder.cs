/*
 * Turns JSON contract payloads into actions on the messaging engine, Windows toasts, the
 * notification center, badge state and messaging preferences, and wraps each outcome in a
 * Response. Most handlers follow one shape: deserialize the payload, log it, validate the required
 * fields (for the Ex variants, also a Version of exactly "2"), do the work in a try block, and
 * return a Response with ErrorCode 0, a failed Response with ErrorCode -1, or, in many handlers,
 * null once an exception is caught. The toast paths share a pipeline: quiet-mode suppression,
 * evaluation, a fresh SessionId, resource substitution, ShowToastAsync, then metrics and a
 * Displayed transaction. Shared state is the lazily built singleton with its container-resolved
 * agents, a one-slot semaphore that serializes queued messages, and named timers started by the
 * trigger and queue handlers and stopped in ShowToastAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Xml;
using Evritra.Modern.Notifications.Toast;
using static Evritra.Modern.Notifications.Toast.ModernToast;
using Evritra.Modern.Notifications.Toast.Templates;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.ProcessUtil;
using DeleteNotificationRequest = GenericMessagingAddin.PayloadTypes.NotificationCenterContract.DeleteNotificationRequest;
using GenericMessagingAddin.Services;
using GenericMessagingAddin.Services.Repositories.Transaction;
using GenericMessagingAddin.Services.Evaluation;
using GenericMessagingAddin.Model;
using GenericMessagingAddin.Services.Repositories.Messages;
using GenericMessagingAddin.Services.Repositories.Resources;
using GenericMessagingAddin.Services.Repositories.Config;
using GenericMessagingAddin.Services.Repositories.Preference;
using GenericMessagingAddin.Shared;
using GenericMessagingAddin.Services.Notify;
using GenericMessagingAddin.Shared.CoreTypes.Contracts.SystemInformation.MachineInformation;
using GenericMessagingAddin.Services.Transform;
using GenericMessagingAddin.Utilities;
using GenericMessagingAddin.Services.Preferences;
using Windows.UI.Notifications;
using Evritra.ImController.Contracts.Contracts.SystemManagement.Messaging;
using GenericMessagingAddin.PayloadTypes.NotificationCenterContract;
using GenericMessagingAddin.Services.Badge;
using GenericMessagingAddin.Services.NotificationCenter;
using Newtonsoft.Json;
using GenericMessagingAddin.Services.NotificationHandler;
using Constants = GenericMessagingAddin.Constants;
using EvritraTelemetry = GenericMessagingAddin.Shared.Telemetry;

namespace GenericMessagingAddin
{
	/// <summary>
	/// RequestResponder
	/// </summary>
	public class RequestResponder
	{
		/// <summary>
		/// Initial count of 1, so only one QueueMessageAsync call at a time can run
		/// CollectAndDisplayMessageAsync. The trigger reroute in QueueMessageAsync returns before
		/// it reaches this gate.
		/// </summary>
		private static readonly SemaphoreSlim RespondToEventSemaphore = new SemaphoreSlim(1);
		/// <summary>
		/// One shared instance is returned by every handler that rejects its input. A change made
		/// to it would therefore show up in every later rejection.
		/// </summary>
		private static readonly Response InvalidParamResponse = new Response
		{
			ErrorCode = 1,
			ErrorDesc = "Parameter is invalid.",
			Type = ResponseType.Void
		};
		/// <summary>
		/// Lazy&lt;T&gt; in its default thread-safe mode runs the private constructor once, on the
		/// first GetInstance call. Every caller then shares that object and its four agents.
		/// </summary>
		private static readonly Lazy<RequestResponder> Instance =
			new Lazy<RequestResponder>(() => new RequestResponder());

		/// <summary>
		/// These four agents are resolved once from the container in the constructor and reused for
		/// every request this singleton handles.
		/// </summary>
		private readonly IMachineInformationAgent _machineInformationAgent;
		private readonly IMessageTransactionAgent _transactionAgent;
		private readonly IMessageRespository _messageRepository;
		private readonly IMessageEvaluationAgent _evaluationAgent;

		/// <summary>
        /// RequestResponder constructor
        /// </summary>
		private RequestResponder()
		{
			// The container must already have registrations for all four interfaces when
			// GetInstance is first called. Otherwise building the singleton fails at this point.
			var instanceContainer = GenericMessagingAddin.Shared.Utilities.Patterns.Ioc.InstanceContainer.GetInstance();
			_transactionAgent = instanceContainer.Resolve<IMessageTransactionAgent>();
			_machineInformationAgent = instanceContainer.Resolve<IMachineInformationAgent>();
			_messageRepository = instanceContainer.Resolve<IMessageRespository>();
			_evaluationAgent = instanceContainer.Resolve<IMessageEvaluationAgent>();
		}

		/// <summary>
		/// Get singleton instance
		/// </summary>
		public static RequestResponder GetInstance()
		{
			return Instance.Value;
		}
		
		/// <summary>
		/// Popup Message asynchronously
		/// </summary>
		/// <param name="callPid">Caller's process ID.</param>
		/// <param name="payload">Details about the contract payload.</param>
		/// <param name="progressCallback">Progress callback handler.</param>
		/// <returns>
		///     <para>Contract result.</para>
		/// </returns>
		public async Task<Response> PopupMessageAsync(uint callPid, string payload, Action<Response> progressCallback)
		{
			// Popup path: verify the caller's executable, parse the Message straight from the
			// payload, drop it in quiet mode, run the local evaluation, register it, then show it
			// as a Normal-scenario toast and report the toast's outcome. Unlike the trigger paths,
			// nothing is fetched from the CMS and no resources are substituted.
			LogUtil.Logger.Info($"Receive message: {payload}");

			// The uint pid is cast to int here and back to uint inside CheckCaller. A caller whose
			// process path can't be resolved, or whose executable CvHelper rejects, gets this
			// failed Response before the payload is even parsed.
			if (!CheckCaller((int)callPid))
			{
				return new Response
				{
					ErrorCode = -1,
					ErrorDesc = "Failed",
					Payload = "caller exe must be signed by Fabrikam",
					Type = ResponseType.Void
				};
			}

			Model.Message message = null;
			try
			{
				// A malformed payload makes FromJson throw or return null. In either case control
				// lands in the catch below and the method returns null.
				message = Serialization<Model.Message>.FromJson(payload);

				// Suppression is checked before evaluation, so a suppressed message costs no rule
				// or preference lookups and records no transaction.
				if (QuietModeAwareMessageManager.GetInstance().ShouldMessageBeSuppressed(message))
				{
					LogUtil.Logger.Info("DND,FocusMode,or ScreenLocked is on, DND Sensitive Message will Skip. message id: " + message.Id);
					return CreateFailedResponse("DND,FocusMode,or ScreenLocked is on, DND Sensitive Message will Skip. message: " + message.Id);
				}

				// This uses the synchronous local checks in EvaluateMessageOfPopupMessage (quiet
				// period, rules, category preference), not _evaluationAgent. The first failing
				// check decides the result.
				var evalResult = EvaluateMessageOfPopupMessage(message);
				if (evalResult.OverallResult != EvaluationResult.Pass)
				{
					LogUtil.Logger.Info($"Message {message.Id} has failed message evaluation, will not display it.");
					return new Response
					{
						ErrorCode = -1,
						ErrorDesc = "Failed",
						Payload = "Evaluate result: " + SerializeUtil.ToJson(evalResult),
						Type = ResponseType.Void
					};
				}

				// The message goes into the engine's info table before its SessionId is assigned
				// on the next line.
				MessagingEngine.GetInstance().UpdateMessageInfoTable(new List<Model.Message> {message});
				message.SessionId = Guid.NewGuid().ToString();
				// Awaits until ShowAsync completes, so the Response carries the final outcome,
				// such as DisplayedAndClicked, along with any ResultArguments returned by the
				// toast.
				var (result, resultArguments) = await ShowToastOfPopupMessageAsync(message);
				var flowResult = new
				{
					PopupToastResult = result.ToString(),
					ResultArguments = resultArguments
				};

				LogUtil.Logger.Info($"PopupMessage: Message {message.Id} has been displayed. Display result: {SerializeUtil.ToJson(flowResult)}");
				// Only DisplayResult.Error gives ErrorCode -1. Displayed, DisplayedAndDismissed
				// and DisplayedAndClicked all count as success. The ?? "" keeps Payload non-null
				// if serialization yields null.
				return new Response
				{
					ErrorCode = result == DisplayResult.Error ? -1 : 0,
					ErrorDesc = result == DisplayResult.Error ? "Failed" : "Succeed",
					Payload = SerializeUtil.ToJson(flowResult) ?? "",
					Type = ResponseType.Void
				};
			}
			// Exception catching so that we capture all exceptions to logs rather than coming out of the API 
			catch (Exception ex)
			{
				LogUtil.Logger.Error($"Exception while PopupMessageAsync({message?.Id}). ErrMsg: {ex.Message}");
			}

			// Reached only after an exception was logged in the catch above. Every other path has
			// already returned.
			return null;
		}

		/// <summary>
		/// Trigger Message asynchronously.
		/// </summary>
		/// <param name="payload">Payload with JSON.</param>
		/// <param name="progressCallback">Progress callback handler.</param>
		/// <param name="cancellationToken">CancellationToken.</param>
		/// <returns>Response</returns>
		public async Task<Response> TriggerMessageAsync(string payload, Action<Response> progressCallback, CancellationToken cancellationToken)
		{
			// Starts the "TriggerMessage" timer that ShowToastAsync stops and logs. If the request
			// fails before a toast is shown, the timer is left running.
			TimeStatisticHelper.Instance.Start("TriggerMessage");

			var request = Serialization<TriggerMessageQueueRequest>.FromJson(payload);

			LogUtil.Logger.Info("Responding to Trigger-Message : " + request?.ToIntentedJson());

			// Id and AssociatedApp are both required. An empty string counts as missing.
			if (request == null || string.IsNullOrEmpty(request.Id) || string.IsNullOrEmpty(request.AssociatedApp))
			{
				return InvalidParamResponse;
			}

			try
			{		
				// An Id that is not a GUID is rejected here. This also keeps the new Guid(id) call
				// in GetResourceItemsFromRequest from throwing a FormatException later.
				if (!Guid.TryParse(request.Id, out Guid messageId))
				{
					return InvalidParamResponse;
				}

				var messagingEngine = MessagingEngine.GetInstance();
				// The full message definition comes from the CMS based on the request. A null
				// result means it could not be found and becomes a failed Response.
				var message = await messagingEngine.CollectMessageFromCmsAsync(request);
				if (message == null)
				{
					return CreateFailedResponse("Can not find the message " + request.Id);
				}

				if (QuietModeAwareMessageManager.GetInstance().ShouldMessageBeSuppressed(message))
				{
					LogUtil.Logger.Info("DND,FocusMode,or ScreenLocked is on, DND Sensitive Message will Skip. message id: " + message.Id);
					return CreateFailedResponse("DND,FocusMode,or ScreenLocked is on, DND Sensitive Message will Skip. message: " + message.Id);
				}

				// ignore CategoryThrottleControl for TriggerMessage
				message.IgnoreCategoryThrottleControl = true;
				// The flag above is set before evaluation, so the agent's category throttle check
				// is skipped for triggered messages while every other evaluation action still
				// runs.
				var evalResult = await _evaluationAgent.EvaluateMessageAsync(message, true, EvaluteActionType.All);
				if (evalResult.OverallResult != EvaluationResult.Pass)
				{
					LogUtil.Logger.Info($"Message {message.Id} has failed message evaluation, will not display it. Evaluate result: {evalResult.ToString()}");
					return CreateFailedResponse("Evaluate result: " + evalResult.ToString());
				}

				// Each display gets a new SessionId. The transaction and metrics recorded for this
				// toast use it to group events from one showing.
				message.SessionId = Guid.NewGuid().ToString();

				var systemInformation = MachineInformationAgent.GetInstance().GetSystemInformation();
				// Substitutions from the request are applied to the message. A false result is
				// only logged, and the toast is still shown with whatever the template holds.
				if (!MessageResourceModifier.ResolveResource(GetResourceItemsFromRequest(request), message, systemInformation))
				{
					LogUtil.Logger.Warn($"Can not find the resource for Message {message.Id}.");
				}
				
				messagingEngine.UpdateMessageInfoTable(new List<Model.Message> { message });

				// Awaits the toast's completion, so this call returns only after the toast
				// finishes or fails. CanPopupAtSameTime picks the Expand scenario when true and
				// Normal when false.
				var result = await ShowToastAndNotifyOfTriigerMessageAsync(message, request.CanPopupAtSameTime);

				// ErrorCode and Result are derived from the same test: only DisplayResult.Error is
				// a failure. Description carries the DisplayResult name, for example
				// "DisplayedAndDismissed".
				return new Response
				{
					ErrorCode = result == DisplayResult.Error ? -1 : 0,
					ErrorDesc = result == DisplayResult.Error ? "Failed" : "Succeed",
					Payload = new MessageRequestResult
					{
						Result = result == DisplayResult.Error ? Result.Fail : Result.Success,
						Description = result.ToString()
					}.ToJson(),
					Type = ResponseType.Void
				};
			}
			// Exception catching so that we capture all exceptions to logs rather than coming out of the API 
			catch (Exception ex)
			{
				LogUtil.Logger.Error("Exception while TriggerMessageAsync(" + request?.Id + "). ErrMsg: " + ex.Message);
				return CreateFailedResponse("Handle message " + request?.Id + " failed. error: " + ex.Message);
			}
		}

		/// <summary>
		/// TriggerMessageAsyncEx
		/// </summary>
		/// <param name="payload"></param>
		/// <param name="progressCallback"></param>
		/// <param name="cancellationToken"></param>
		/// <returns>
		///     <para>Response.</para>
		/// </returns>
		public async Task<Response> TriggerMessageAsyncEx(string payload, Action<Response> progressCallback, CancellationToken cancellationToken)
		{
			// Same validation, evaluation and resource steps as TriggerMessageAsync. The
			// difference is that the toast runs in the background and this call returns right away
			// with a ToastDialogId, while the real outcome is reported later through a
			// "MsgDisplayResult_Notification" event.
			TimeStatisticHelper.Instance.Start("TriggerMessage");
			
			var request = Serialization<TriggerMessageQueueRequest>.FromJson(payload);

			LogUtil.Logger.Info("Responding to Trigger-Message : " + request?.ToIntentedJson());

			if (request == null || string.IsNullOrEmpty(request.Id) || string.IsNullOrEmpty(request.AssociatedApp))
			{
				return InvalidParamResponse;
			}

			// Unlike TriggerMessageAsync, the GUID check sits outside the try. Either way the
			// reply to a bad Id is InvalidParamResponse.
			if (!Guid.TryParse(request.Id, out Guid messageId))
			{
				return InvalidParamResponse;
			}

			try
			{
				var messagingEngine = MessagingEngine.GetInstance();
				var message = await messagingEngine.CollectMessageFromCmsAsync(request);
				if (message == null)
				{
					return CreateFailedResponse("Can not find the message " + request.Id);
				}

				if (QuietModeAwareMessageManager.GetInstance().ShouldMessageBeSuppressed(message))
				{
					LogUtil.Logger.Info("DND,FocusMode,or ScreenLocked is on, DND Sensitive Message will Skip. message id: " + message.Id);
					return CreateFailedResponse("DND,FocusMode,or ScreenLocked is on, DND Sensitive Message will Skip. message: " + message.Id);
				}

				// ignore CategoryThrottleControl for TriggerMessage
				message.IgnoreCategoryThrottleControl = true;
				var evalResult = await _evaluationAgent.EvaluateMessageAsync(message, true, EvaluteActionType.All);
				if (evalResult.OverallResult != EvaluationResult.Pass)
				{
					LogUtil.Logger.Info($"Message {message.Id} has failed message evaluation, will not display it. Evaluate result: {evalResult.ToString()}");
					return CreateFailedResponse("Evaluate result: " + evalResult.ToString());
				}

				message.SessionId = Guid.NewGuid().ToString();

				var systemInformation = MachineInformationAgent.GetInstance().GetSystemInformation();
				if (!MessageResourceModifier.ResolveResource(GetResourceItemsFromRequest(request), message, systemInformation))
				{
					LogUtil.Logger.Warn($"Can not find the resource for Message {message.Id}.");
				}

				messagingEngine.UpdateMessageInfoTable(new List<Model.Message> { message });
				// The id is made here and passed both to the background task, where ShowToastAsync
				// registers the toast under it, and to the caller in the Response. DismissMessage
				// and the result event can then refer to this toast.
				var toastDialogId = Guid.NewGuid();
				// Fire-and-forget. The task isn't awaited, its exceptions are only logged, and
				// needNotify is true so the outcome goes out as an event.
				_ = Task.Run(async () =>
				  {
					  try
					  {
						  await ShowToastAndNotifyOfTriigerMessageAsync(message, request.CanPopupAtSameTime, toastDialogId, true);
					  }
					  catch (Exception ex)
					  {
						  LogUtil.Logger.Error("Exception in TriggerMessageAsyncEx ShowToastAndNotifyAsync Task. ErrMsg: " + ex.Message);
					  }
				  }
				);


				// Success here means only that the toast was scheduled. A later display error
				// appears only in the notification event, not in this Response.
				var messageRequestResult = new MessageRequestResult
				{
					Result = Result.Success,
					Description = $"Success to call api to show. Message {message.Id}",
					ToastDialogId = toastDialogId.ToString()
				};

				return new Response
				{
					ErrorCode = 0,
					ErrorDesc = "Succeed",
					Payload = messageRequestResult.ToJson(),
					Type = ResponseType.Void
				};
			}
			// Exception catching so that we capture all exceptions to logs rather than coming out of the API 
			catch (Exception ex)
			{
				LogUtil.Logger.Error("Exception while TriggerMessageAsync(" + request?.Id + "). ErrMsg: " + ex.Message);
				return CreateFailedResponse("Handle message " + request?.Id + " failed. error: " + ex.Message);
			}
		}

		/// <summary>
		/// DismissMessage
		/// </summary>
		/// <param name="payload"></param>
		/// <param name="progressCallback"></param>
		/// <param name="cancellationToken"></param>
		/// <returns>
		///     <para>Response.</para>
		/// </returns>
		public Response DismissMessage(string payload, Action<Response> progressCallback, CancellationToken cancellationToken)
		{
			// Dismisses a toast that was registered in ToastDialogManager by the background task
			// in TriggerMessageAsyncEx, looking it up by its ToastDialogId.
			var request = Serialization<DismissMessageRequest>.FromJson(payload);

			LogUtil.Logger.Info("Responding to Dismiss-Message : " + request?.ToIntentedJson());

			if (request == null || string.IsNullOrEmpty(request.ToastDialogId))
			{
				return InvalidParamResponse;
			}

			try
			{
				// A ToastDialogId that is present but not a GUID gets a failed Response with a
				// description, not InvalidParamResponse.
				if (!Guid.TryParse(request.ToastDialogId, out Guid toastDialogId))
				{
					return CreateFailedResponse("ToastDialogId format is error. " + request.ToastDialogId);
				}

				// Item1 tells whether the toast was hidden and Item2 gives a description. An id
				// that was never registered is a case for HideToast to decide.
				var dismissResult = ToastDialogManager.HideToast(toastDialogId);
				
				var messageRequestResult = new MessageRequestResult
				{
					Result = dismissResult.Item1 ? Result.Success : Result.Fail,
					Description = dismissResult.Item2
				};

				// ErrorCode stays 0 even when hiding failed. Only ErrorDesc and the payload's
				// Result show the failure.
				return new Response
				{
					ErrorCode = 0,
					ErrorDesc = dismissResult.Item1 ? "Succeed" : "Failed",
					Payload = messageRequestResult.ToJson(),
					Type = ResponseType.Void
				};
			}
			// Exception catching so that we capture all exceptions to logs rather than coming out of the API 
			catch (Exception ex)
			{
				LogUtil.Logger.Error("Exception while DismissMessageAsync(" + request?.ToastDialogId + "). ErrMsg: " + ex.Message);
				return CreateFailedResponse("Handle toastDialogId " + request?.ToastDialogId + " failed. error: " + ex.Message);
			}
		}



		/// <summary>
		/// Queue Message asynchronously
		/// </summary>
		/// <param name="payload">Payload with JSON</param>
		/// <param name="progressCallback">Progress callback handler.</param>
		/// <param name="cancellationToken">CancellationToken</param>
		/// <returns>
		///     <para>Contract result.</para>
		/// </returns>
		public async Task<Response> QueueMessageAsync(string payload, Action<Response> progressCallback, CancellationToken cancellationToken)
		{
			// Starts the "QueueMessage" timer, which ShowToastAsync stops when a toast is actually
			// shown.
			TimeStatisticHelper.Instance.Start("QueueMessage");

			var request = Serialization<MessageQueueRequest>.FromJson(payload);

			LogUtil.Logger.Info("Responding to Queue-Message : " + request?.ToIntentedJson());

			if (request == null || string.IsNullOrEmpty(request.Id) || string.IsNullOrEmpty(request.AssociatedApp))
			{
				return InvalidParamResponse;
			}
			
			// Tracks whether WaitAsync succeeded, so the finally block releases only a slot this
			// call holds. Early returns and a cancelled wait leave it false.
			bool semaphoreAcquired = false;
			try
			{
				if (!Guid.TryParse(request.Id, out Guid requestMessageId))
				{
					return InvalidParamResponse;
				}

				// Message ids allowed by TiggerMessageSettings skip the queue. They are rebuilt as
				// a trigger request with CanPopupAtSameTime forced to true and handled by
				// TriggerMessageAsync without taking the semaphore.
				if (TiggerMessageSettings.Instance.IsAllowed(requestMessageId))
				{
					LogUtil.Logger.Info("Responding by Trigger-Message because Tws toast : " + request.Id);
					var triggerMessageQueueRequest = new TriggerMessageQueueRequest
					{
						Id = request.Id,
						AssociatedApp = request.AssociatedApp,
						RequestingComponent = request.RequestingComponent,
						FileLocation = request.FileLocation,
						Resources = request.Resources,
						CanPopupAtSameTime = true
					};

					return await TriggerMessageAsync(triggerMessageQueueRequest.ToJson(), progressCallback, cancellationToken);
				}

				// Cancellation while waiting throws OperationCanceledException. The catch logs it
				// and the method returns null with semaphoreAcquired still false.
				await RespondToEventSemaphore.WaitAsync(cancellationToken);
				semaphoreAcquired = true;

				// Collection, evaluation and display are all done by the messaging engine while
				// this call holds the only semaphore slot. A second queued request waits here
				// until the first completes.
				var messageResult = await MessagingEngine.GetInstance().CollectAndDisplayMessageAsync(request, cancellationToken);
				LogUtil.Logger.Info("QueueMessage: Message " + request.Id + " has been displayed. Display result: " + messageResult.ToJson());

				return new Response
				{
					ErrorCode = 0,
					ErrorDesc = "Succeed",
					Payload = messageResult.ToJson(),
					Type = ResponseType.Void
				};

			}
			// Exception catching so that we capture all exceptions to logs rather than coming out of the API 
			catch (Exception ex)
			{
				LogUtil.Logger.Error($"Exception while QueueMessageAsync({request?.Id}). ErrMsg: {ex.Message}");
			}
			finally
			{
				// Runs on every exit from the try, including the early returns and the trigger
				// reroute. The flag prevents a Release without a matching wait, which would push
				// the count above 1.
				if (semaphoreAcquired)
				{
					RespondToEventSemaphore.Release();
				}
			}

			// Reached only after an exception was logged. Successful and rejected requests have
			// already returned.
			return null;
		}

		/// <summary>
		/// Notification Invoked asynchronously
		/// </summary>
		/// <param name="payload">Payload with JSON</param>
		/// <param name="progressCallback">Progress callback handler.</param>
		/// <param name="cancellationToken">CancellationToken</param>
		/// <returns>
		///     <para>Contract result.</para>
		/// </returns>
		public async Task<Response> NotificationInvokedAsync(string payload, Action<Response> progressCallback, CancellationToken cancellationToken)
		{
			// Forwards a toast activation to NotificationResponder. Any non-null request is
			// accepted, with no field-level validation here.
			var request = Serialization<NotificationInvokedDetailsRequest>.FromJson(payload);
			LogUtil.Logger.Info("Responding to Forward-MessageInvocation : " + request?.ToIntentedJson());

			if (request == null)
			{
				return InvalidParamResponse;
			}

			try
			{
				//call API to notify the action response
				await NotificationResponder.GetInstance().HandleNotificationAsync(request);

				// Returned once HandleNotificationAsync completes without throwing. An exception
				// is logged with the raw payload and the method returns null.
				return new Response
				{
					ErrorCode = 0,
					ErrorDesc = "Succeed",
					Payload = new MessageRequestResult
					{
						Result = Result.Success,
						Description = $"GenericMessagingAddin has successfully received and processed the request"
					}.ToJson(),
					Type = ResponseType.Void
				};
			}
			// Exception catching so that we capture all exceptions to logs rather than coming out of the API 
			catch (Exception ex)
			{
				LogUtil.Logger.Error($"Exception while NotificationInvokedAsync({payload}). ErrMsg: {ex.Message}");
			}
			return null;
		}

		public Response GetOobeQuietPeriodToastLimitState(string payload, Action<Response> progressCallback, CancellationToken cancellationToken)
		{
			try
			{
				// The whole handler, deserialization included, sits inside the try. A bad payload
				// therefore yields either InvalidParamResponse (null result) or a failed Response
				// with the exception message.
				var request = Serialization<OobeQuietPeriodToastLimitState>.FromJson(payload);

				if (request is null)
				{
					LogUtil.Logger.Info("GetOobeQuietPeriodToastLimitState command received with invalid payload: " + payload);
					return InvalidParamResponse;
				}

				// IsSupported short-circuits the check. For an app id that isn't supported,
				// Enabled is reported as false without asking the agent.
				var isSupported = OOBEQuietPeriodAgent.GetInstance().IsSupported(request.AppId);
				var isOobeQuietPeriodToastLimitStateEnabled = isSupported ? OOBEQuietPeriodAgent.GetInstance().IsOobeQuietPeriodToastLimitStateEnabled(request.AppId) : false;

				LogUtil.Logger.Info($"Responding to GetOobeQuietPeriodToastLimitState : {isOobeQuietPeriodToastLimitStateEnabled}");

				return new Response
				{
					ErrorCode = 0,
					ErrorDesc = "Succeed",
					Payload = new OobeQuietPeriodToastLimitState { Enabled = isOobeQuietPeriodToastLimitStateEnabled, IsSupported = isSupported, AppId = request.AppId }.ToJson(),
					Type = ResponseType.Void
				};
			}
			catch (Exception ex)
			{
				LogUtil.Logger.Error("Exception while GetOobeQuietPeriodToastLimitState. ErrMsg: " + ex.Message);
				return CreateFailedResponse(ex.Message);
			}
		}

		public Response SetOobeQuietPeriodToastLimitState(string payload, Action<Response> progressCallback, CancellationToken cancellationToken)
		{
			try
			{
				var request = Serialization<OobeQuietPeriodToastLimitState>.FromJson(payload);
				if (request is null)
				{
					LogUtil.Logger.Info("SetOobeQuietPeriodToastLimitState command received with invalid payload: " + payload);
					return InvalidParamResponse;
				}
				LogUtil.Logger.Info($"Responding to SetOobeQuietPeriodToastLimitState : {request.Enabled}");

				// The agent's boolean decides the reply: true gives ErrorCode 0 with a null
				// Payload, false gives ErrorCode -1 with "Set operation failed".
				if (OOBEQuietPeriodAgent.GetInstance().SetOobeQuietPeriodToastLimitState(request.AppId, request.Enabled))
				{
					LogUtil.Logger.Info("SetOobeQuietPeriodToastLimitState succeeded.");
					return new Response
					{
						ErrorCode = 0,
						ErrorDesc = "Succeed",
						Payload = null,
						Type = ResponseType.Void
					};

				}
				LogUtil.Logger.Info("SetOobeQuietPeriodToastLimitState failed.");
				return new Response
				{
					ErrorCode = -1,
					ErrorDesc = "Failed",
					Payload = "Set operation failed",
					Type = ResponseType.Void
				};

			}
			catch (Exception ex)
			{
				LogUtil.Logger.Error("Exception while SetOobeQuietPeriodToastLimitState. ErrMsg: " + ex.Message);
				return CreateFailedResponse(ex.Message);
			}
		}

		#region Get/Set Messaging Preference

		/// <summary>
		/// Get messaging preference asynchronously
		/// </summary>
		/// <param name="payload">Payload</param>
		/// <param name="progressCallback">Progress callback handler</param>
		/// <param name="cancellationToken">CancellationToken</param>
		/// <returns>
		///     <para>Contract result</para>
		/// </returns>
		public async Task<Response> GetMessagingPreferenceAsync(string payload, Action<Response> progressCallback, CancellationToken cancellationToken)
		{
			try
			{
				// The request is deserialized and passed on without a null check. How a null
				// request is handled is up to PreferencesManager.
				var request = Serialization<MessagingPreferenceGetRequest>.FromJson(payload);
				LogUtil.Logger.Info($"Responding to Get-MessagingPreference : " + request?.ToIntentedJson());

				// Each call builds a new PreferencesManager graph through GetPreferenceManager, so
				// no preference state is cached between requests here.
				var preferenceManager = GetPreferenceManager();
				var response = await preferenceManager.GetMessagingPreferenceAsync(request);
				return new Response
				{
					ErrorCode = 0,
					ErrorDesc = "Succeed",
					Payload = response.ToJson(),
					Type = ResponseType.Void
				};
			}
			// Exception catching so that we capture all exceptions to logs rather than coming out of the API 
			catch (Exception ex)
			{
				LogUtil.Logger.Error("Exception while GetMessagingPreferenceAsync. ErrMsg: " + ex.Message);
			}

			return null;
		}

		/// <summary>
		/// Set messaging preference asynchronously
		/// </summary>
		/// <param name="payload">Payload</param>
		/// <param name="progressCallback">Progress callback handler</param>
		/// <param name="cancellationToken">CancellationToken</param>
		/// <returns>
		///     <para>Contract result</para>
		/// </returns>
		public async Task<Response> SetMessagingPreferenceAsync(string payload, Action<Response> progressCallback, CancellationToken cancellationToken)
		{
			try
			{
				var request = Serialization<MessagingPreferenceSetRequest>.FromJson(payload);
				LogUtil.Logger.Info($"Responding to Set-MessagingPreference : " + request?.ToIntentedJson());

				// When the messaging plugin is installed, the same request is also sent to it in
				// the background. The local update below proceeds without waiting for the plugin.
				if (MessagingPluginDetector.IsMessagingPluginInstalled())
				{
					ForwardSetPreferenceRequestToPlugin(request);
				}

				var preferenceManager = GetPreferenceManager();
				var response = await preferenceManager.SetPreferenceAsync(request);
				return new Response
				{
					ErrorCode = 0,
					ErrorDesc = "Succeed",
					Payload = response.ToJson(),
					Type = ResponseType.Void
				};
			}
			// Exception catching so that we capture all exceptions to logs rather than coming out of the API 
			catch (Exception ex)
			{
				LogUtil.Logger.Error("Exception while SetMessagingPreferenceAsync. ErrMsg: " + ex.Message);
			}

			return null;
		}

		#endregion

		#region The outer capabilities of the Notification Center

		/// <summary>
		/// Get Notifications Asynchronously
		/// </summary>
		/// <param name="payload">request params json string.</param>
		/// <param name="progressCallback">Progress callback.</param>
		/// <param name="cancellationToken">CancelationToken.</param>
		/// <returns>
		///     <para>Result.</para>
		/// </returns>
		public Response GetNotification(string payload, Action<Response> progressCallback, CancellationToken cancellationToken)
		{
			// Version 1 of the notification center query. Type picks content or unread count, and
			// only Windows toast messages are searched.
			var request = Serialization<GetNotificationRequest>.FromJson(payload);

			LogUtil.Logger.Info("Responding to Get-Notifications : " + request?.ToIntentedJson());

			// Both Type and Category are nullable in the request and both must be set. Otherwise
			// InvalidParamResponse is returned.
			if (request == null ||
			(!request.Type.HasValue || !request.Category.HasValue))
			{
				return InvalidParamResponse;
			}

			try
			{
				// Records that the notification center is being used at version "1" and marks that
				// a first get request has arrived. The Ex handler sets "2", so the most recent
				// caller decides the stored version.
				NotificationCenterAgent.GetInstance().CurrentNotificationCenterVersion = "1";
				NotificationCenterSettings.Instance.SetFirstGetNotificationRequest();
				//Get the content of an unread notification
				if (request.Type == GetNotificationType.Content)
				{
					// The notification list is serialized with Newtonsoft.Json as-is and sent back
					// as the payload.
					var result = NotificationCenterAgent.GetInstance().GetNotifications(request.Category.Value, Constants.SearchNotificationMessageType.WindowsToastMessage);
					return new Response
					{
						ErrorCode = 0,
						ErrorDesc = "Succeed",
						Payload = Newtonsoft.Json.JsonConvert.SerializeObject(result),
						Type = ResponseType.Void
					};

				}
				//Get the number of unread notifications
				var countResult = NotificationCenterAgent.GetInstance().GetNotificationsCount(request.Category.Value, Constants.SearchNotificationMessageType.WindowsToastMessage);
				//WinForm has no place to call functions other than this one
				BadgeServiceHelper.GetInstance().UpdateBadges();
				// Any Type other than Content falls through to the count branch. The payload is
				// the count as text, for example "3", and the badges are refreshed just before.
				return new Response
				{
					ErrorCode = 0,
					ErrorDesc = "Succeed",
					Payload = countResult.ToString(),
					Type = ResponseType.Void
				};
			}
			// Exception catching so that we capture all exceptions to logs rather than coming out of the API 
			catch (Exception ex)
			{
				LogUtil.Logger.Error("Exception while Get-Notifications. ErrMsg: " + ex.Message);
			}
			return null;
		}

		/// <summary>
		/// Get Notifications Asynchronously
		/// </summary>
		/// <param name="payload">request params json string.</param>
		/// <param name="progressCallback">Progress callback.</param>
		/// <param name="cancellationToken">CancelationToken.</param>
		/// <returns>
		///     <para>Result.</para>
		/// </returns>
		public Response GetNotificationEx(string payload, Action<Response> progressCallback, CancellationToken cancellationToken)
		{
			try
			{
				var request = Serialization<GetNotificationRequestEx>.FromJson(payload);

				LogUtil.Logger.Info("Responding to Get-Notifications : " + request?.ToIntentedJson());

				if (request == null ||
				(!request.Data.Type.HasValue || !request.Data.Category.HasValue))
				{
					return InvalidParamResponse;
				}

				// The version must be exactly the string "2". A casing or format variant such as
				// "2.0" is refused with "Unrecognized version number".
				if (!string.Equals(request.Version, "2"))
				{
					return new Response
					{
						ErrorCode = -1,
						ErrorDesc = "Failed",
						Payload = "Unrecognized version number",
						Type = ResponseType.Void
					};
				}

				NotificationCenterAgent.GetInstance().CurrentNotificationCenterVersion = "2";
				NotificationCenterSettings.Instance.SetFirstGetNotificationRequest();

				//Get the content of an unread notification
				if (request.Data.Type == GetNotificationType.Content)
				{
					// Version 2 searches all message types for content, while the count below uses
					// OnlyText, so the list and the count can cover different sets.
					var inappMsgs = NotificationCenterAgent.GetInstance().GetNotifications(request.Data.Category.Value, Constants.SearchNotificationMessageType.All);

					// The two tile filters are lazy Where clauses. They run only when
					// SerializeObject enumerates the sequence, and the category names are compared
					// case-insensitively.
					if (!NotificationCenterAgent.GetInstance().NeedMessageCenterPromoTile())
					{
						inappMsgs = inappMsgs.Where(x => !"InappPromoTile".Equals(x.Category, StringComparison.InvariantCultureIgnoreCase));
					}

					if (!NotificationCenterAgent.GetInstance().NeedMessageCenterPromoTextTile())
					{
						inappMsgs = inappMsgs.Where(x => !"InappMessageTile".Equals(x.Category, StringComparison.InvariantCultureIgnoreCase));
					}

					return new Response
					{
						ErrorCode = 0,
						ErrorDesc = "Succeed",
						Payload = Newtonsoft.Json.JsonConvert.SerializeObject(inappMsgs),
						Type = ResponseType.Void
					};

				}
				//Get the number of unread notifications
				var countResult = NotificationCenterAgent.GetInstance().GetNotificationsCount(request.Data.Category.Value, Constants.SearchNotificationMessageType.OnlyText);
				//WinForm has no place to call functions other than this one
				BadgeServiceHelper.GetInstance().UpdateBadges();
				// The count path also refreshes the badges before returning the number as text.
				return new Response
				{
					ErrorCode = 0,
					ErrorDesc = "Succeed",
					Payload = countResult.ToString(),
					Type = ResponseType.Void
				};
			}
			// Exception catching so that we capture all exceptions to logs rather than coming out of the API 
			catch (Exception ex)
			{
				LogUtil.Logger.Error("Exception while Get-Notifications. ErrMsg: " + ex.Message);
			}
			return null;
		}

		/// <summary>
		/// Get Single Notification Asynchronously
		/// </summary>
		/// <param name="payload">request params json string.</param>
		/// <param name="progressCallback">Progress callback.</param>
		/// <param name="cancellationToken">CancelationToken.</param>
		/// <returns>
		///     <para>Result.</para>
		/// </returns>
		public Response GetSingleNotification(string payload, Action<Response> progressCallback, CancellationToken cancellationToken)
		{
			try
			{
				var request = Serialization<GetSingleNotificationRequestEx>.FromJson(payload);

				LogUtil.Logger.Info("Responding to Get-SingleNotificationEx : " + request?.ToIntentedJson());

				// Needs a non-empty Data.Id and version "2". Here a bad GUID gets
				// InvalidParamResponse, not a failed Response.
				if (request == null || string.IsNullOrEmpty(request.Data.Id))
				{
					return InvalidParamResponse;
				}

				if (!string.Equals(request.Version, "2"))
				{
					return new Response
					{
						ErrorCode = -1,
						ErrorDesc = "Failed",
						Payload = "Unrecognized version number",
						Type = ResponseType.Void
					};
				}

				if (Guid.TryParse(request.Data.Id, out Guid messageId) == false)
				{
					return InvalidParamResponse;
				}

				NotificationCenterAgent.GetInstance().CurrentNotificationCenterVersion = "2";
				// The single notification is serialized directly. A lookup that returns null
				// serializes as the JSON text "null" with ErrorCode 0.
				var result = NotificationCenterAgent.GetInstance().GetSingleNotification(messageId);
				return new Response
				{
					ErrorCode = 0,
					ErrorDesc = "Succeed",
					Payload = Newtonsoft.Json.JsonConvert.SerializeObject(result),
					Type = ResponseType.Void
				};

			}
			// Exception catching so that we capture all exceptions to logs rather than coming out of the API 
			catch (Exception ex)
			{
				LogUtil.Logger.Error("Exception while Get-SingleNotificationEx. ErrMsg: " + ex.Message);
				// Unlike most handlers here, an exception in this one produces a failed Response
				// carrying the exception message instead of null.
				return new Response
				{
					ErrorCode = -1,
					ErrorDesc = "Failed",
					Payload = ex.Message,
					Type = ResponseType.Void
				};
			}

		}
		/// <summary>
		/// Delete Notification Asynchronously
		/// </summary>
		/// <param name="payload">request params json string.</param>
		/// <param name="progressCallback">Progress callback.</param>
		/// <param name="cancellationToken">CancelationToken.</param>
		/// <returns>
		///     <para>Result.</para>
		/// </returns>
		public Response DeleteNotification(string payload, Action<Response> progressCallback, CancellationToken cancellationToken)
		{
			// Version 1 delete. DeleteNotificationRequest has its own FromString parser instead of
			// the Serialization helper, and parsing runs outside the try.
			var request = DeleteNotificationRequest.FromString(payload);

			LogUtil.Logger.Info("Responding to Delete-Notification : " + request?.ToIntentedJson());

			if (request == null ||
			request.MessageIds == null ||
			request.MessageIds.Length == 0
			)
			{
				return InvalidParamResponse;
			}

			try
			{

				// ToList parses every id before any deletion. For example, ["<guid>", "abc"]
				// throws a FormatException on "abc", nothing is deleted, and the catch makes the
				// method return null.
				List<Guid> guids = request.MessageIds.Select(Guid.Parse).ToList();
				NotificationCenterAgent.GetInstance().DeleteNotifications(guids);
				return new Response
				{
					ErrorCode = 0,
					ErrorDesc = "Succeed",
					Type = ResponseType.Void
				};

			}
			// Exception catching so that we capture all exceptions to logs rather than coming out of the API 
			catch (Exception ex)
			{
				LogUtil.Logger.Error($"Exception while DeleteNotificationAsync. messageIds:({request.MessageIds}). ErrMsg: {ex.Message}");
			}
			// Null here means an exception was logged, such as a malformed id or a failure inside
			// DeleteNotifications.
			return null;
		}


		/// <summary>
		/// Delete Notification Asynchronously
		/// </summary>
		/// <param name="payload">request params json string.</param>
		/// <param name="progressCallback">Progress callback.</param>
		/// <param name="cancellationToken">CancelationToken.</param>
		/// <returns>
		///     <para>Result.</para>
		/// </returns>
		public Task<Response> DeleteNotificationAsyncEx(string payload, Action<Response> progressCallback, CancellationToken cancellationToken)
		{
			// Declared outside the try so the catch can log its ids. The method isn't async, and
			// every result is wrapped with Task.FromResult.
			DeleteNotificationRequestEx request = null;
			try
			{
				request = Serialization<DeleteNotificationRequestEx>.FromJson(payload);

				LogUtil.Logger.Info("Responding to Delete-Notification : " + request?.ToIntentedJson());

				if (request == null ||
				request.MessageIds == null ||
				request.MessageIds.Length == 0)
				{
					return Task.FromResult(InvalidParamResponse);
				}

				if (!string.Equals(request.Version, "2"))
				{
					return Task.FromResult(new Response
					{
						ErrorCode = -1,
						ErrorDesc = "Failed",
						Payload = "Unrecognized version number",
						Type = ResponseType.Void
					});
				}

				// Same all-or-nothing parsing as DeleteNotification: one malformed id aborts the
				// whole batch before any deletion.
				List<Guid> guids = request.MessageIds.Select(Guid.Parse).ToList();
				NotificationCenterAgent.GetInstance().DeleteNotifications(guids);
				return Task.FromResult(new Response
				{
					ErrorCode = 0,
					ErrorDesc = "Succeed",
					Type = ResponseType.Void
				});

			}
			// Exception catching so that we capture all exceptions to logs rather than coming out of the API 
			catch (Exception ex)
			{
				LogUtil.Logger.Error($"Exception while DeleteNotificationAsync. messageIds:({request?.MessageIds}). ErrMsg: {ex.Message}");
			}
			return Task.FromResult<Response>(null);
		}

		/// <summary>
		/// Add Notification Asynchronously
		/// </summary>
		/// <param name="payload">request params json string.</param>
		/// <param name="progressCallback">Progress callback.</param>
		/// <param name="cancellationToken">CancelationToken.</param>
		/// <returns>
		///     <para>Result.</para>
		/// </returns>
		public Response AddNotification(string payload, Action<Response> progressCallback, CancellationToken cancellationToken)
		{
			var request = Serialization<AddNotificationRequest>.FromJson(payload);

			LogUtil.Logger.Info("Responding to Add-Notification : " + request?.ToIntentedJson());

			if (request == null)
			{
				return InvalidParamResponse;
			}

			try
			{

				// The template helper adjusts the request in place before it is stored, so the
				// stored notification reflects the enhanced template data.
				ToastTemplateDataHelper.EnhanceAddNotificationRequest(request);
				// The agent's boolean maps straight to ErrorCode 0 or -1. Neither branch carries a
				// payload.
				if (NotificationCenterAgent.GetInstance().AddNotification(request))
				{
					return new Response
					{
						ErrorCode = 0,
						ErrorDesc = "Succeed",
						Type = ResponseType.Void
					};
				}
				else
				{
					return new Response
					{
						ErrorCode = -1,
						ErrorDesc = "Failed",
						Type = ResponseType.Void
					};
				}
			}
			// Exception catching so that we capture all exceptions to logs rather than coming out of the API 
			catch (Exception ex)
			{
				LogUtil.Logger.Error($"Exception while AddNotificationAsync. MessageIds:({request.Id}). ErrMsg: {ex.Message}");
				return new Response
				{
					ErrorCode = -1,
					ErrorDesc = "Failed",
					Payload = ex.Message,
					Type = ResponseType.Void
				};
			}

		}
		/// <summary>
		/// Add cms Notification Asynchronously
		/// </summary>
		/// <param name="payload">request params json string.</param>
		/// <param name="progressCallback">Progress callback.</param>
		/// <param name="cancellationToken">CancelationToken.</param>
		/// <returns>
		///     <para>Result.</para>
		/// </returns>
		public async Task<Response> AddCMSNotificationAsync(string payload, Action<Response> progressCallback, CancellationToken cancellationToken)
		{
			try
			{
				var request = Serialization<AddCMSNotificationRequest>.FromJson(payload);

				LogUtil.Logger.Info("Responding to Add-CMSNotification : " + request?.ToIntentedJson());

				if (request == null ||
				string.IsNullOrEmpty(request.Data.Id)
				)
				{
					return InvalidParamResponse;
				}

				// Order of checks: version, GUID, CMS lookup, evaluation, category conversion.
				// Each failure returns before the notification center is touched.
				if (!string.Equals(request.Version, "2"))
				{
					return new Response
					{
						ErrorCode = -1,
						ErrorDesc = "Failed",
						Payload = "Unrecognized version number",
						Type = ResponseType.Void
					};
				}

				if (!Guid.TryParse(request.Data.Id, out Guid messageId))
				{
					return InvalidParamResponse;
				}

				// Fetches the message definition from the CMS. The notification center receives it
				// as a notification instead of a toast.
				var message = await MessagingEngine.GetInstance().CollectMessageFromCmsAsync(request.Data);
				if (message == null)
				{
					return CreateFailedResponse("Can not find the message " + request.Data.Id);
				}

				// Unlike the trigger paths, IgnoreCategoryThrottleControl isn't set here, so the
				// message's existing setting applies to evaluation.
				var evalResult = await _evaluationAgent.EvaluateMessageAsync(message, true, EvaluteActionType.All);
				if (evalResult.OverallResult != EvaluationResult.Pass)
				{
					LogUtil.Logger.Info($"Message {message.Id} has failed message evaluation, will not add it to notification center.");
					return CreateFailedResponse("Evaluate result: " + SerializeUtil.ToJson(evalResult));
				}
				
				// The message's category must appear as a key in the cloud
				// CategoryConversionConfig table. An empty result means no mapping exists, and the
				// message is refused.
				var categoryConversion = GetConversionCategory(message.Category);
				if (string.IsNullOrEmpty(categoryConversion))
				{
					LogUtil.Logger.Info($"Message {message.Id} has unallowed category {message.Category}, will not add it to notification center.");
					return CreateFailedResponse("unallowed category: " + message.Category);
				}

				// The stored category is the mapped value, for example "A" becoming "B" under a
				// config of {"A":"B"}, and not the CMS category.
				message.Category = categoryConversion;
				message.SessionId = Guid.NewGuid().ToString();

				var systemInformation = MachineInformationAgent.GetInstance().GetSystemInformation();
				if (!MessageResourceModifier.ResolveResource(GetResourceItemsFromRequest(request.Data), message, systemInformation))
				{
					LogUtil.Logger.Warn($"Can not find the resource for Message {message.Id}.");
				}

				// A Displayed transaction is recorded only when the add succeeds, using the
				// SessionId assigned above. A failed add records nothing and returns ErrorCode -1.
				if (NotificationCenterAgent.GetInstance().AddNotificationWithoutSubstitution(message, "directly add to notification center"))
				{
					//Process Message Metrics
					_transactionAgent.RecordTransaction(message.Id, TransactionType.Displayed, message.SessionId);

					return new Response
					{
						ErrorCode = 0,
						ErrorDesc = "Succeed",
						Type = ResponseType.Void
					};
				}
				else
				{
					return new Response
					{
						ErrorCode = -1,
						ErrorDesc = "Failed",
						Type = ResponseType.Void
					};
				}
			}
			// Exception catching so that we capture all exceptions to logs rather than coming out of the API 
			catch (Exception ex)
			{
				LogUtil.Logger.Error($"Exception while AddCMSNotificationAsync. ErrMsg: {ex.Message}");
				return new Response
				{
					ErrorCode = -1,
					ErrorDesc = "Failed",
					Payload = ex.Message,
					Type = ResponseType.Void
				};
			}

		}
		/// <summary>
		/// Read Notification Asynchronously
		/// </summary>
		/// <param name="payload">request params json string.</param>
		/// <param name="progressCallback">Progress callback.</param>
		/// <param name="cancellationToken">CancelationToken.</param>
		/// <returns>
		///     <para>Result.</para>
		/// </returns>
		public Response ReadNotification(string payload, Action<Response> progressCallback, CancellationToken cancellationToken)
		{
			var request = ReadNotificationRequest.FromString(payload);

			LogUtil.Logger.Info("Responding to Read-Notification : " + request?.ToIntentedJson());

			if (request == null ||
			request.MessageIds == null ||
			request.MessageIds.Length == 0
			)
			{
				return InvalidParamResponse;
			}

			try
			{
				// Same all-or-nothing id parsing as the delete handlers. A malformed id leaves
				// every notification unchanged and leads to a null return.
				List<Guid> guids = request.MessageIds.Select(Guid.Parse).ToList();
				NotificationCenterAgent.GetInstance().SetNotificationToRead(guids);

				return new Response
				{
					ErrorCode = 0,
					ErrorDesc = "Succeed",
					Type = ResponseType.Void
				};

			}
			// Exception catching so that we capture all exceptions to logs rather than coming out of the API 
			catch (Exception ex)
			{
				LogUtil.Logger.Error($"Exception while ReadNotificationAsync. MessageIds:({request.MessageIds}). ErrMsg: {ex.Message}");
			}
			// Reached only after an exception was logged.
			return null;
		}

		/// <summary>
		/// Read Notification Asynchronously
		/// </summary>
		/// <param name="payload">request params json string.</param>
		/// <param name="progressCallback">Progress callback.</param>
		/// <param name="cancellationToken">CancelationToken.</param>
		/// <returns>
		///     <para>Result.</para>
		/// </returns>
		public async Task<Response> ReadNotificationAsyncEx(string payload, Action<Response> progressCallback, CancellationToken cancellationToken)
		{
			ReadNotificationRequestEx request = null;
			try
			{
				request = Serialization<ReadNotificationRequestEx>.FromJson(payload);

				LogUtil.Logger.Info("Responding to Read-Notification : " + request?.ToIntentedJson());

				if (request == null ||
				request.MessageIds == null ||
				request.MessageIds.Length == 0
				)
				{
					return InvalidParamResponse;
				}

				if (!string.Equals(request.Version, "2"))
				{
					return new Response
					{
						ErrorCode = -1,
						ErrorDesc = "Failed",
						Payload = "Unrecognized version number",
						Type = ResponseType.Void
					};
				}

				List<Guid> guids = request.MessageIds.Select(Guid.Parse).ToList();
				// Besides marking the ids as read, the agent returns the in-app tile entries that
				// were updated. Only those drive the metrics below.
				var updatedInappMsgs = NotificationCenterAgent.GetInstance().SetNotificationToReadAndReturnInappMsgs(guids);
				if (updatedInappMsgs != null && updatedInappMsgs.Count > 0)
				{
					foreach (var tile in updatedInappMsgs)
					{
						// Each updated tile is looked up in the message repository one at a time.
						// Tiles whose message is missing are skipped without error.
						var msg = await _messageRepository.GetMessageAsync(tile.MessageId);
						if (msg != null)
						{
							// Sends a Read action event with no evaluation result, so the reason
							// fields in the event are null.
							SendVantageInappMessageMetrics(msg, EvritraTelemetry.EventFactory.Constants.ActionType.Read, null);
						}
					}
				}

				return new Response
				{
					ErrorCode = 0,
					ErrorDesc = "Succeed",
					Type = ResponseType.Void
				};

			}
			// Exception catching so that we capture all exceptions to logs rather than coming out of the API 
			catch (Exception ex)
			{
				LogUtil.Logger.Error($"Exception while ReadNotificationAsync. MessageIds:({request?.MessageIds}). ErrMsg: {ex.Message}");
			}
			return null;
		}

		/// <summary>
		/// Get state
		/// </summary>
		/// <param name="payload">request params json string.</param>
		/// <param name="progressCallback">Progress callback.</param>
		/// <param name="cancellationToken">CancelationToken.</param>
		/// <returns>
		///     <para>state true/false.</para>
		/// </returns>
		public Response GetStateCommand(string payload, Action<Response> progressCallback,CancellationToken cancellationToken)
		{
			LogUtil.Logger.Info("Responding to Get-State");
			try
			{
				// The payload is bool.ToString(), so the caller receives "True" or "False" with a
				// capital first letter.
				bool state = BadgeServiceHelper.GetInstance().GetBadgeState();

				return new Response
				{
					ErrorCode = 0,
					ErrorDesc = "Succeed",
					Payload = state.ToString(),
					Type = ResponseType.Void
				};

			}
			// Exception catching so that we capture all exceptions to logs rather than coming out of the API 
			catch (Exception ex)
			{
				LogUtil.Logger.Error("Exception while NotificationInvokedAsync(" + payload + "). ErrMsg: " + ex.Message);
			}
			return null;
		}

		/// <summary>
		/// Get state ex
		/// </summary>
		/// <param name="payload">request params json string.</param>
		/// <param name="progressCallback">Progress callback.</param>
		/// <param name="cancellationToken">CancelationToken.</param>
		/// <returns>
		///     <para>state true/false.</para>
		/// </returns>
		public Response GetStateCommandEx(string payload, Action<Response> progressCallback, CancellationToken cancellationToken)
		{
			LogUtil.Logger.Info("Responding to Get-State");
			try
			{
				var request = Serialization<GetNotifyCenterStateRequestEx>.FromJson(payload);
				if (request is null)
				{
					return InvalidParamResponse;
				}

				// Version 2 adds only the payload and version checks. The badge state is read the
				// same way as in GetStateCommand.
				if (!string.Equals(request.Version, "2"))
				{
					return new Response
					{
						ErrorCode = -1,
						ErrorDesc = "Failed",
						Payload = "Unrecognized version number",
						Type = ResponseType.Void
					};
				}

				bool state = BadgeServiceHelper.GetInstance().GetBadgeState();

				return new Response
				{
					ErrorCode = 0,
					ErrorDesc = "Succeed",
					Payload = state.ToString(),
					Type = ResponseType.Void
				};

			}
			// Exception catching so that we capture all exceptions to logs rather than coming out of the API 
			catch (Exception ex)
			{
				LogUtil.Logger.Error("Exception while NotificationInvokedAsync(" + payload + "). ErrMsg: " + ex.Message);
			}
			return null;
		}

		/// <summary>
		/// Set state
		/// </summary>
		/// <param name="payload">request params json string.</param>
		/// <param name="progressCallback">Progress callback.</param>
		/// <param name="cancellationToken">CancelationToken.</param>
		/// <returns>
		///     <para>state true/false.</para>
		/// </returns>
		public async Task<Response> SetStateCommandAsync(string payload, Action<Response> progressCallback, CancellationToken cancellationToken)
		{
			// The payload must be a bare JSON boolean such as true. The text null yields no value
			// and InvalidParamResponse. This call sits outside the try, so text that isn't valid
			// JSON for bool? throws to the caller.
			var request = JsonConvert.DeserializeObject<bool?>(payload);
			if (request is null || !request.HasValue)
			{
				LogUtil.Logger.Info("Set-State command received with invalid payload: " + payload);
				return InvalidParamResponse;
			}

			LogUtil.Logger.Info($"Responding to Set-State : {request.Value}");

			try
			{
				// The same three steps as SetBadgeStateAndNotifyStateChanged: set, read back, fire
				// "NotificationCenter_StateChanged".
				await BadgeServiceHelper.GetInstance().SetBadgeState(request.Value);
				// The state is read back after the set, and that value, not the requested one,
				// goes into both the event and the Response.
				var enabled = BadgeServiceHelper.GetInstance().GetBadgeState();
				CustomEventHelper.FireCustomEvent("NotificationCenter_StateChanged", enabled.ToString());
				return new Response
				{
					ErrorCode = 0,
					ErrorDesc = "Succeed",
					Payload = enabled.ToString(),
					Type = ResponseType.Void
				};

			}
			// Exception catching so that we capture all exceptions to logs rather than coming out of the API 
			catch (Exception ex)
			{
				LogUtil.Logger.Error("Exception while NotificationInvokedAsync(" + payload + "). ErrMsg: " + ex.Message);
			}
			return null;
		}

		/// <summary>
		/// Set state ex
		/// </summary>
		/// <param name="payload">request params json string.</param>
		/// <param name="progressCallback">Progress callback.</param>
		/// <param name="cancellationToken">CancelationToken.</param>
		/// <returns>
		///     <para>state true/false.</para>
		/// </returns>
		public async Task<Response> SetStateCommandAsyncEx(string payload, Action<Response> progressCallback, CancellationToken cancellationToken)
		{
			try
			{
				var request = Serialization<SetNotifyCenterStateRequestEx>.FromJson(payload);
				if (request is null)
				{
					LogUtil.Logger.Info("Set-State command received with invalid payload: " + payload);
					return InvalidParamResponse;
				}

				LogUtil.Logger.Info($"Responding to Set-State : {request.Enable}");

				if (!string.Equals(request.Version, "2"))
				{
					return new Response
					{
						ErrorCode = -1,
						ErrorDesc = "Failed",
						Payload = "Unrecognized version number",
						Type = ResponseType.Void
					};
				}
				// Delegates to the shared helper once the payload and version are valid. The
				// Response carries the read-back state.
				var enabled = await SetBadgeStateAndNotifyStateChanged(request.Enable);
				return new Response
				{
					ErrorCode = 0,
					ErrorDesc = "Succeed",
					Payload = enabled.ToString(),
					Type = ResponseType.Void
				};

			}
			// Exception catching so that we capture all exceptions to logs rather than coming out of the API 
			catch (Exception ex)
			{
				LogUtil.Logger.Error("Exception while NotificationInvokedAsync(" + payload + "). ErrMsg: " + ex.Message);
			}
			return null;
		}

		/// <summary>
		/// Sets the badge state, reads it back, and announces the read-back value as text on
		/// "NotificationCenter_StateChanged". The return value is that same read-back state.
		/// </summary>
		public async Task<bool> SetBadgeStateAndNotifyStateChanged(bool enable)
		{
			await BadgeServiceHelper.GetInstance().SetBadgeState(enable);
			var enabled = BadgeServiceHelper.GetInstance().GetBadgeState();
			CustomEventHelper.FireCustomEvent("NotificationCenter_StateChanged", enabled.ToString());
			return enabled;
		}

		#endregion

		public async Task CollectAndDisplayNoRequestedMessagesAsync()
		{
			// Exception catching so that we capture all exceptions to logs rather than coming out of the API 
			try
			{
				// Runs the engine's pass over messages that no caller requested. Exceptions are
				// logged and swallowed so the caller never sees them.
				await MessagingEngine.GetInstance().CollectAndDisplayNoRequestedMessagesAsync();
			}
			catch (Exception ex)
			{
				LogUtil.Logger.Error("RequestResponder:CollectAndDisplayNoRequestedMessagesAsync: Exception at high level. " + ex.Message);
			}
		}

		#region Private methods
		/// <summary>
		/// Cast from request.Resources to Message.Resource
		/// </summary>
		private IEnumerable<ResourceItem> GetResourceItemsFromRequest(TriggerMessageQueueRequest request)
		{
			// Maps a trigger request's substitutions to ResourceItems keyed by the request Id. The
			// Id must parse as a GUID, as the trigger handlers check before calling.
			return GetResourceItemsFromRequest(request.Id, request.Resources);
		}

		/// <summary>
		/// Cast from request.Resources to Message.Resource
		/// </summary>
		private IEnumerable<ResourceItem> GetResourceItemsFromRequest(MessageQueueRequest request)
		{
			// The same mapping for a queue request. It relies on the same GUID rule for Id.
			return GetResourceItemsFromRequest(request.Id, request.Resources);
		}

		/// <summary>
		/// Cast from request.Resources to Message.Resource
		/// </summary>
		private IEnumerable<ResourceItem> GetResourceItemsFromRequest(string id, Substitution[] resources)
		{
			// A null resources array gives an empty list, not null, so callers can pass the result
			// to ResolveResource without a check.
			List<ResourceItem> resourceList = new List<ResourceItem>();

			if (resources == null)
			{
				return resourceList;
			}
			
			//	Loop through resources
			foreach (var resource in resources)
			{
				// Each Substitution becomes one Substitution-type ResourceItem. For example, two
				// key/value pairs give two items that share the message GUID parsed from id.
				resourceList.Add(new ResourceItem(new Guid(id), ResourceType.Substitution, resource.Key, resource.Value));
			}

			return resourceList;
		}

		/// <summary>
		/// Cast from Toast Complete Reason to Display Result
		/// </summary>
		private DisplayResult ToastCompleteReasonToDisplayResult(ToastResult.ToastCompleteReason completionReason)
		{
			// Translates how the toast ended into the contract's DisplayResult. Triggered maps to
			// plain Displayed, meaning shown with no click or dismiss recorded.
			switch (completionReason)
			{
				case ToastResult.ToastCompleteReason.Clicked:
					return DisplayResult.DisplayedAndClicked;
				case ToastResult.ToastCompleteReason.Dismissed:
					return DisplayResult.DisplayedAndDismissed;
				case ToastResult.ToastCompleteReason.Triggered:
					return DisplayResult.Displayed;
				case ToastResult.ToastCompleteReason.Error:
					return DisplayResult.Error;
				// Any completion reason not listed above, including values added to the enum
				// later, is treated as Error.
				default:
					return DisplayResult.Error;
			}
		}

		/// <summary>
		/// Check whether the calling exe is signed by a trusted publisher.
		/// </summary>
		/// <param name="callerPid">caller's process ID</param>
		/// <returns>Is calling request exe signed by a trusted publisher.</returns>
		private bool CheckCaller(int callerPid)
		{
			// The process path comes from the pid. An empty or null path, for example when the
			// process has already exited, rejects the caller.
			string assemblyFullPath = ProcessHelper.GetProcessFullPath((uint)callerPid);
			if (string.IsNullOrEmpty(assemblyFullPath))
			{
				return false;
			}

			// Accepts the caller only when CvHelper.IsAssemblyTrusted returns true for that
			// executable path. Its out string is discarded.
			if (CvHelper.IsAssemblyTrusted(assemblyFullPath, out string _, null))
			{
				return true;
			}

			LogUtil.Logger.Info($"Contract caller exe must be signed by Fabrikam. exe path: {assemblyFullPath}");
			return false;
		}

		private void AddAndModiyScenario(ref XmlDocument xmlDoc, MeesageScenario scenario)
		{
			// Looks for a root element named toast. If the template has none, the null-conditional
			// call leaves the document unchanged.
			var toastNode = xmlDoc.SelectSingleNode("toast") as XmlElement;
			toastNode?.SetAttribute("scenario", scenario.ToLowerString());
		}

		private async Task<ToastResult> ShowToastAsync(Model.Message message, MeesageScenario scenario = MeesageScenario.Normal, Guid? toastDialogId = null)
		{
			// message.TemplateData must be well-formed XML. Otherwise LoadXml throws, and the
			// exception surfaces through the calling handler's catch.
			var xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(message.TemplateData);
			// Normal leaves the template as authored. Any other scenario overwrites the root's
			// scenario attribute with the scenario's ToLowerString form.
			if (scenario != MeesageScenario.Normal)
			{
				this.AddAndModiyScenario(ref xmlDoc, scenario);
			}

			var toastXmlTemplate = new CustomToastXmlTemplate(xmlDoc);

			// TimeSpan(1, 0, 0, 0) is one day, so the toast expires 24 hours after it is built
			// here.
			TimeSpan expirationTimeSpan = new TimeSpan(1, 0, 0, 0);

			var toastConfig =
				new ToastConfiguration(message.AppUserModelId, DateTimeOffset.Now.Add(expirationTimeSpan));
			var toast = new ModernToast(toastXmlTemplate, toastConfig);

			// Registering under the dialog id lets DismissMessage hide this toast later. Toasts
			// shown without an id can't be dismissed that way.
			if (toastDialogId != null)
			{
				ToastDialogManager.AddToast(toastDialogId.Value, toast);
			}

			// Both timers are stopped and logged for every toast, whichever handler started them.
			// The span of a timer that wasn't started in this flow depends on TimeStatisticHelper.
			TimeStatisticHelper.Instance.Stop("TriggerMessage");
			LogUtil.Logger.Info($"Begin to show toast by windows api. TriggerMessage span time: {TimeStatisticHelper.Instance.GetElapsedMilliseconds("TriggerMessage")} ms. toast id: {message.Id.ToString()}");
			TimeStatisticHelper.Instance.Stop("QueueMessage");
			LogUtil.Logger.Info($"Begin to show toast by windows api. QueueMessage span time: {TimeStatisticHelper.Instance.GetElapsedMilliseconds("QueueMessage")} ms. toast id: {message.Id.ToString()}");
			// CancellationToken.None means cancelling the original request does not stop a toast
			// that is already showing. The awaited ToastResult may be null, and the callers map
			// null to Error.
			return await toast.ShowAsync(CancellationToken.None);
		}

		/// <summary>
		/// Local evaluation for popup messages with three checks in order: OOBE quiet period, rules
		/// against system information and transaction history, then the user's category preference.
		/// The first failure returns a Fail result tagged with its ReasonType.
		/// </summary>
		private MergedEvalResult EvaluateMessageOfPopupMessage(Model.Message message)
		{
			// check OOBE QuietPeriod
			var oobeQuiteResult = OOBEQuietPeriodAgent.GetInstance().Evaluate(message);
			// A quiet-period failure returns at once, so rules and preferences are not consulted
			// for that message.
			if (oobeQuiteResult.OverallResult != EvaluationResult.Pass)
			{
				LogUtil.Logger.Info($"OOBEQuietPeriod: Message {message.Id.ToString()}-{message.Title} is NOT applicable. Result: {oobeQuiteResult.OverallResult}. Reason: {oobeQuiteResult.Reason}");
				return new MergedEvalResult(EvaluationResult.Fail, ReasonType.OOBEQuietPeriod, oobeQuiteResult.Reason.ToString(), "");
			}

			//Get system information 
			var systemInformation = _machineInformationAgent.GetSystemInformation();

			// Check message with rule agent
			var ruleResult = RulesEvaluationAgent.Evaluate(message, systemInformation, _transactionAgent);
			// On a rule failure the rule's ExtraInfo becomes the merged result's description, and
			// the preference check is skipped.
			if (ruleResult.OverallResult != EvaluationResult.Pass)
			{
				LogUtil.Logger.Info($"Rules: Message {message.Id.ToString()}-{message.Title} is NOT applicable. Result: {ruleResult.OverallResult}. Reason: {ruleResult.Reason}, Description: {ruleResult.ExtraInfo}");
				return new MergedEvalResult(EvaluationResult.Fail, ReasonType.Rules, ruleResult.ExtraInfo, "");
			}

			// check category of preference
			MessagePreferenceRepository preferenceAgent = new MessagePreferenceRepository();
			// Finds the preferences stored for the message's association whose Type equals its
			// Category, ignoring case. For example, "Promo" matches a preference typed "promo".
			var preferenceItems =
				preferenceAgent.GetPreferencesByApp(message.Association)
					.Where(p => p.Type.Equals(message.Category, StringComparison.OrdinalIgnoreCase));
			// Only the first matching preference counts, and only IsEnabled == 0 blocks. A
			// category with no stored preference passes.
			if (preferenceItems.Any() && preferenceItems.FirstOrDefault().IsEnabled == 0)
			{
				LogUtil.Logger.Info($"CategoryEvaluationAgent: Message: {message.Id.ToString()}-{message.Title} not allowed because category: {message.Category} is disabled from settings");
				return new MergedEvalResult(EvaluationResult.Fail, ReasonType.Category, "category: " + message.Category + " is disabled from settings", "");
			}

			// Reaching here means all three checks passed.
			return new MergedEvalResult(EvaluationResult.Pass, ReasonType.Pass, "", "");
		}

		private void ForwardSetPreferenceRequestToPlugin(MessagingPreferenceSetRequest request)
		{
			// The request is sent to the plugin on the thread pool without awaiting, so the
			// caller's Response never reflects the plugin's result. Failures only reach the log.
			Task.Run(() =>
			{
				try
				{
					var requestAgent = new GenericMessagingAddin.Shared.Utilities.ImcRequestAgent();
					// The request is serialized to XML for the plugin contract, while the local
					// preference path uses the object directly.
					var result = requestAgent.MakeRequest(
						GenericMessagingAddin.Shared.CoreTypes.Contracts.Messaging.ContractConstants.Get.ContractName,
						GenericMessagingAddin.Shared.CoreTypes.Contracts.Messaging.ContractConstants.Get.CommandNameSetMessagingPreference,
						request.ToXml());
					// An empty reply is treated as failure and logged. The local preference update
					// goes ahead regardless.
					if (string.IsNullOrEmpty(result))
					{
						LogUtil.Logger.Info("ForwardSetPreferenceRequestToPlugin failed.");
					}
				}
				// Exception catching so that we capture all exceptions to logs rather than coming out of the API 
				catch (Exception ex)
				{
					LogUtil.Logger.Error("Exception while ForwardSetPreferenceRequestToPlugin. ErrMsg: " + ex.Message);
				}
			});
		}

		private PreferencesManager GetPreferenceManager()
		{
			// Builds a new PreferencesManager for each preference request. Only the config agent
			// comes from the container; the other parts are created here or taken from their
			// singletons.
			IConfigAgent configAgent = GenericMessagingAddin.Shared.Utilities.Patterns.Ioc.InstanceContainer.GetInstance().Resolve<IConfigAgent>();
			PolicyAgent policyAgent = new PolicyAgent(configAgent);
			// One repository instance is shared by UserPreferenceAgent and PreferencesManager, so
			// both read and write through the same object.
			IMessagePreferenceAgent preferenceAgent = new MessagePreferenceRepository();
			UserPreferenceAgent userPreferenceAgent = new UserPreferenceAgent(preferenceAgent);
			var machineInformationAgent = MachineInformationAgent.GetInstance();

			return new PreferencesManager(policyAgent, userPreferenceAgent, machineInformationAgent, configAgent, preferenceAgent);
		}

		private void SendVantageInappMessageMetrics(Model.Message message, EvritraTelemetry.EventFactory.Constants.ActionType type, MergedEvalResult result)
		{
			try
			{
				// A null message sends nothing. The result argument may be null, in which case the
				// reason, description and extra-info fields of the event are null.
				if (message is null)
				{
					return;
				}
				
				EvritraTelemetry.MessagingEvent messagingEvent;
				messagingEvent = EvritraTelemetry.EventFactory.CreateVantageInappMessageActionEvent(message.Association, message.Id.ToString(), message.Title,
							  message.SourceType.ToString(), message.SessionId, type, message.Category, message.Initiative, result?.Reason.ToString(), result?.ReasonDescription, result?.ExtraInfo);

				// The factory can return null, and in that case no event is logged. Exceptions
				// from building or logging are swallowed.
				if (messagingEvent != null)
				{
					EvritraTelemetry.EventLogger.GetInstance().Log(messagingEvent);
				}
			}
			// Exception catching so that we capture all exceptions to logs rather than coming out of the API 
			catch (Exception ex)
			{
				LogUtil.Logger.Error("Exception while SendVantageInappMessageMetrics. ErrMsg: " + ex.Message);
			}
		}

		/// <summary>
		/// Standard failure reply: ErrorCode -1 and "Failed", with the description wrapped as a
		/// Fail MessageRequestResult serialized to JSON in the payload.
		/// </summary>
		private Response CreateFailedResponse(string description)
		{
			var messageRequestResult = new MessageRequestResult
			{
				Result = Result.Fail,
				Description = description
			};

			return new Response
			{
				ErrorCode = -1,
				ErrorDesc = "Failed",
				Payload = messageRequestResult.ToJson(),
				Type = ResponseType.Void
			};
		}

		/// <summary>
		/// Shared display step for the trigger paths: enhance the template arguments, show the
		/// toast, map and log the outcome, send metrics, record a Displayed transaction on success,
		/// and optionally fire the result event for the asynchronous variant.
		/// </summary>
		private async Task<DisplayResult> ShowToastAndNotifyOfTriigerMessageAsync(Model.Message message, bool canPopupAtSameTime = true, Guid? toastDialogId = null, bool needNotify = false)
		{
			// Template arguments are enhanced on the message itself before its TemplateData is
			// loaded in ShowToastAsync.
			ToastTemplateDataHelper.EnhanceTemplateArguments(message);

			// canPopupAtSameTime true selects the Expand scenario, which rewrites the toast's
			// scenario attribute. False keeps the template's own Normal form.
			var toastResult = await ShowToastAsync(message, canPopupAtSameTime ? MeesageScenario.Expand : MeesageScenario.Normal, toastDialogId);
			// A null ToastResult counts as Error. Otherwise the completion reason decides, for
			// example Dismissed giving DisplayedAndDismissed.
			var result = (toastResult == null) ? DisplayResult.Error : ToastCompleteReasonToDisplayResult(toastResult.CompletionReason);
			LogUtil.Logger.Info($"TriggerMessage: Message {message.Id} has been displayed. Display result: {result.ToString()}");
			ToastMetricsHelper.GetInstance().SendMessageDisplayResultMetrics(message, toastResult, false, canPopupAtSameTime);
			// Only the three displayed outcomes record a Displayed transaction. Error records
			// none.
			switch (result)
			{
				case DisplayResult.Displayed:
				case DisplayResult.DisplayedAndDismissed:
				case DisplayResult.DisplayedAndClicked:
					_transactionAgent.RecordTransaction(message.Id, TransactionType.Displayed, message.SessionId);
					break;
			}

			if (needNotify)
			{
				if (result == DisplayResult.Error)
				{
					// On error, this blocks the current thread for 2000 ms before the system
					// notification setting is read for the description.
					Task.Delay(2000).Wait();
				}
				// On error the description comes from the app's system notification setting, for
				// example a disabled setting's name, or "Unknown" when notifications are enabled.
				// On success it is the DisplayResult name.
				var reason = result == DisplayResult.Error ? GetErrorDescription(message.AppUserModelId) : result.ToString();
				var messageRequestResult = new
				{
					Result = result == DisplayResult.Error ? Result.Fail : Result.Success,
					Description = reason,
					ToastDialogId = toastDialogId
				};
				// ToastDialogId in the event matches the id TriggerMessageAsyncEx returned, so
				// listeners can pair the event with their earlier call.
				var args = new Event()
				{
					Name = "MsgDisplayResult_Notification",
					EventArgs = SerializeUtil.ToJson(messageRequestResult)
				};

				// A non-zero return from FireCustomEvent means the event wasn't dispatched. It is
				// logged as a warning, and the display result is still returned.
				int notifyResult = EventHelper.FireCustomEvent(args);
				if (notifyResult != 0)
				{
					LogUtil.Logger.Warn($"Failed to Dispatch MsgDisplayResult_Notification. ErrCode: {notifyResult}");
				}
				LogUtil.Logger.Info($"Dispatch MsgDisplayResult_Notification, result : {notifyResult}");
			}
			return result;
		}

		/// <summary>
		/// Popup display: always the Normal scenario, no dialog id and no event. It returns the
		/// display result along with the toast's ResultArguments.
		/// </summary>
		private async Task<Tuple<DisplayResult, string>> ShowToastOfPopupMessageAsync(Model.Message message)
		{
			ToastTemplateDataHelper.EnhanceTemplateArguments(message);

			var toastResult = await ShowToastAsync(message, MeesageScenario.Normal, null);
			var result = (toastResult == null) ? DisplayResult.Error : ToastCompleteReasonToDisplayResult(toastResult.CompletionReason);
			ToastMetricsHelper.GetInstance().SendMessageDisplayResultMetrics(message, toastResult, false, false);
			switch (result)
			{
				case DisplayResult.Displayed:
				case DisplayResult.DisplayedAndDismissed:
				case DisplayResult.DisplayedAndClicked:
					_transactionAgent.RecordTransaction(message.Id, TransactionType.Displayed, message.SessionId);
					break;
			}
			// ResultArguments is null when the toast returned no ToastResult, and the popup
			// handler's payload then carries a null ResultArguments.
			return new Tuple<DisplayResult, string>(result, toastResult?.ResultArguments);
		}

		private string GetErrorDescription(string appUserModelId)
		{
			// Reads the system notification setting for this app model id. Any value other than
			// Enabled is returned by name as the error reason.
			var systemSetting = NotificationSettingsHelper.GetSystemNotificationSettings(appUserModelId);
			if (systemSetting != NotificationSetting.Enabled)
			{
				return systemSetting.ToString();
			}
			return "Unknown";
		}

		/// <summary>
		/// Maps a message category through the "CategoryConversionConfig" cloud setting, a JSON
		/// object of category to replacement. An empty string means "not allowed", whether the key
		/// is missing, the config is absent or unreadable, or an exception occurred.
		/// </summary>
		private string GetConversionCategory(string category)
		{
			try
			{
				// Cloud settings are set up lazily on first use and checked again afterwards,
				// since setup may still leave them unavailable.
				if (AddinEnvironment.CloudSettings == null)
				{
					AddinEnvironment.Setup("GenericMessagingAddin");
				}
				if (AddinEnvironment.CloudSettings == null)
				{
					return string.Empty;
				}

				var configs = AddinEnvironment.CloudSettings["CategoryConversionConfig"];
				if (string.IsNullOrWhiteSpace(configs))
				{
					return string.Empty;
				}

				// The JSON must be a flat string-to-string object. Other shapes throw here, the
				// catch logs the error, and the result is empty.
				var table = JsonConvert.DeserializeObject<Dictionary<string, string>>(configs);
				if (table == null || table.Count == 0)
				{
					return string.Empty;
				}

				// The lookup is case-sensitive with the dictionary's default comparer. With
				// {"News":"Info"}, "News" maps to "Info" while "news" is refused. A null category
				// throws inside the try and also yields empty.
				if (table.ContainsKey(category))
				{
					return table[category];
				}
			}
			// Exception catching so that we capture all exceptions to logs rather than coming out of the API 
			catch (Exception ex)
			{
				LogUtil.Logger.Error($"Exception while GetConversionCategory. category: {category}, ErrMsg: {ex.Message}");
			}

			// Reached when the category has no entry in the table or after an exception was
			// logged.
			return string.Empty;
		}

		#endregion
	}
}
