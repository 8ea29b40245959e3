using System.Linq;

namespace Evritra.Messaging.Desktop.Ui.ViewModel
{
    /// <summary>
    /// Class and methods to handle SL&Recs experience
    /// </summary>
    public class SLRecsViewModel : Evritra.Messaging.Desktop.Ui.Utilities.Mvvm.ObservableObject
    {
        /// <summary>
        /// URI for default image if one does not get included in a one page experience
        /// </summary>
        private const string DefaultBingUri = "pack://application:,,,/Evritra.Messaging.Desktop.Ui;component/Assets/bing.png";

        /// <summary>
        /// Lifetime manager for this add-in
        /// </summary>
        private readonly GenericMessagingAddin.Utilities.AddinLifetimeManager _addinLifetimeManager;

        /// <summary>
        /// Message manager instance
        /// </summary>
        private readonly Evritra.Messaging.Desktop.Agent.Services.IMessageManager _messageManager;

        /// <summary>
        /// The source of this UI
        /// </summary>
        private readonly System.Windows.Window _window;

        /// <summary>
        /// The source of the registry where the UI pages are picked to show
        /// </summary>
        private readonly GenericMessagingAddin.Shared.SLRecs.SLRecsRegistry _slRecsRegistry;

        /// <summary>
        /// Handler to call the event when the focus is on the cancel button
        /// </summary>
        public delegate void ButtonFocusHandler();

        /// <summary>
        /// Handler to show image if preview image path is present
        /// </summary>
        public delegate void ShowPreviewImageHandler();

        /// <summary>
        /// Gets MessageId of current message object
        /// </summary>
        public System.Guid MessageID
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets command to open Vantage
        /// </summary>
        private Evritra.Messaging.Desktop.Ui.Utilities.Mvvm.RelayCommand _openVantageClickCommand;

        /// <summary>
        /// Gets or sets command to open hyperlink1
        /// </summary>
        private Evritra.Messaging.Desktop.Ui.Utilities.Mvvm.RelayCommand _hyperLinkClickCommand1;

        /// <summary>
        /// Gets or sets command to open web browser
        /// </summary>
        private Evritra.Messaging.Desktop.Ui.Utilities.Mvvm.RelayCommand _hyperLinkClickCommand2;

        /// <summary>
        /// Gets or sets command to open web browser(CTA)
        /// </summary>
        private Evritra.Messaging.Desktop.Ui.Utilities.Mvvm.RelayCommand _hyperLinkClickCommand3;

        /// <summary>
        /// Gets or sets browser text in the UI
        /// </summary>
        private string _browserOptionText;

        /// <summary>
        /// Gets or sets User Acceptance text in the UI
        /// </summary>
        private string _userAcceptanceText;

        /// <summary>
        /// Gets or sets titel text of the UI to be shown
        /// </summary>
        private string _title;

        /// <summary>
        /// Gets or sets hyper link1 text of the UI to be shown
        /// </summary>
        private string _hyperLinkText1;

        /// <summary>
        /// Gets or sets hyper link2 text of the UI to be shown
        /// </summary>
        private string _hyperLinkText2;

        /// <summary>
        /// Gets or sets finish text of the UI to be shown
        /// </summary>
        private string _finishText;

        /// <summary>
        /// Gets or sets open Vantage text in the UI
        /// </summary>
        private string _openVantage;

        /// <summary>
        /// Gets or sets checkbox text of the UI to be shown
        /// </summary>
        private string _checkBoxText;

        /// <summary>
        /// Gets or sets checkbox middle text of the UI to be shown
        /// </summary>
        private string _checkBoxMiddleText;

        /// <summary>
        /// Gets or sets checkbox end text of the UI to be shown
        /// </summary>
        private string _checkBoxEndText;

        /// <summary>
        /// Gets or sets CTA hyper link1 text of the UI to be shown
        /// </summary>
        private string _hyperLinkText3;

        /// <summary>
        /// Gets or sets hyperliniks1Address
        /// </summary>
        private string _hyperLinkAddress1;

        /// <summary>
        /// Gets or sets hyperlinks2Address
        /// </summary>
        private string _hyperLinkAddress2;

        /// <summary>
        /// Gets or sets hyperlinks3Address
        /// </summary>
        private string _hyperLinkAddress3;

        /// <summary>
        /// To show the visibility of CTA feature demo link
        /// </summary>
        private bool _isHyperLink3Visible;

        /// <summary>
        /// To bind the Page One header in the UI
        /// </summary>
        private string _pageOneHeader;

        /// <summary>
        /// To bind the Page One description in the UI
        /// </summary>
        private string _pageOneDescription;

        /// <summary>
        /// To bind the Page One description two in the UI
        /// </summary>
        private string _pageOneDescriptionTwo;

        /// <summary>
        /// To validate if preview image URL exists
        /// </summary>
        private bool _issPreviewURLExists;

        /// <summary>
        /// Gets/set Image URL
        /// </summary>
        private string _previewimageURL;

        /// <summary>
        /// Gets/set Image caption
        /// </summary>
        private string _imageCaption;

        /// <summary>
        /// Gets/set tthe friendly name of the SL&Rec type
        /// </summary>
        private string _friendlyName;

        /// <summary>
        /// To bind the Page Two header in the UI
        /// </summary>
        private string _pageTwoHeader;

        /// <summary>
        /// To bind the Page Two description in the UI
        /// </summary>
        private string _pageTwoDescription;

        /// <summary>
        /// To bind the Page Two description two in the UI
        /// </summary>
        private string _pageTwoDescriptionTwo;

        /// <summary>
        /// To hold the number of the page shown in the UI
        /// </summary>
        private int _pageNumber = 1;

        /// <summary>
        /// Contains the value whether the checkbox is checked.
        /// </summary>
        private bool _isSLRecsChecked = true;

        /// <summary>
        /// Boolean variable reverts back to true only when UI Close button is clicked
        /// </summary>
        private bool _isUICloseClicked = true;

        /// <summary>
        /// To bind the visibility of page one of the UI
        /// </summary>
        private bool _isPageOne;

        /// <summary>
        /// Gets or sets page one option list object
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<Evritra.Messaging.Desktop.Ui.ViewModel.Messaging.SLRecsOptionViewModel> _pageOneOptionList;

        /// <summary>
        /// Gets or sets page two option list object
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<Evritra.Messaging.Desktop.Ui.ViewModel.Messaging.SLRecsOptionViewModel> _pageTwoOptionList;

        /// <summary>
        /// Gets or sets margin for the UI grid container
        /// </summary>
        private System.Windows.Thickness _gridMargin;

        /// <summary>
        /// Initializes a new instance of the SLRecsViewModel class.
        /// </summary>
        /// <param name="messageManager">Message manager instance</param>
        /// <param name="machineInformationAgent">Machine information agent instance</param>
        /// <param name="window">Window instance</param>
        public SLRecsViewModel(Evritra.Messaging.Desktop.Agent.Services.IMessageManager messageManager, GenericMessagingAddin.Shared.IMachineInformationAgent machineInformationAgent, System.Windows.Window window)
        {
            this._messageManager = messageManager;
            this.PageOneOptionList = new System.Collections.ObjectModel.ObservableCollection<Evritra.Messaging.Desktop.Ui.ViewModel.Messaging.SLRecsOptionViewModel>();
            this.PageTwoOptionList = new System.Collections.ObjectModel.ObservableCollection<Evritra.Messaging.Desktop.Ui.ViewModel.Messaging.SLRecsOptionViewModel>();
            this._window = window;
            this._slRecsRegistry = GenericMessagingAddin.Shared.SLRecs.SLRecsRegistry.GetInstance();
            this._addinLifetimeManager = GenericMessagingAddin.Utilities.AddinLifetimeManager.GetInstance();
            // The lifetime manager is a shared instance from GetInstance, so it is reset before
            // this pop-up registers its handler. The handler is then added so a system timeout
            // reports and closes this pop-up.
            this._addinLifetimeManager.Reset();
            // SendUITimeOutStatus is registered here and closes the window through the window
            // dispatcher. It must not touch the window directly, since the shown code does not
            // prove which thread raises the timeout.
            this._addinLifetimeManager.AddSystemTimeOutHandler(new GenericMessagingAddin.Utilities.AddinLifetimeManager.SystemTimeOutHandler(this.SendUITimeOutStatus));
        }

        /// <summary>
        /// Event to attach command to focus on close button of the relevant UI
        /// </summary>
        public event ButtonFocusHandler ButtonFocusHandle;

        /// <summary>
        /// Event to show image if the path is present
        /// </summary>
        public event SLRecsViewModel.ShowPreviewImageHandler ShowImageHandle;

        /// <summary>
        /// Gets or sets title text of the UI
        /// </summary>
        public string Title
        {
            get
            {
                return this._title;
            }

            set
            {
                if (this._title != value)
                {
                    this._title = value;
                    this.RaisePropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// Gets or sets the value whether UI Close button was clicked or not
        /// </summary>
        public bool IsUICloseClicked
        {
            get
            {
                return this._isUICloseClicked;
            }

            set
            {
                if (this._isUICloseClicked != value)
                {
                    this._isUICloseClicked = value;
                    this.RaisePropertyChanged("IsUICloseClicked");
                }
            }
        }

        /// <summary>
        /// Gets or sets page one header of the UI to be shown
        /// </summary>
        public string PageOneHeader
        {
            get
            {
                return this._pageOneHeader;
            }

            set
            {
                if (this._pageOneHeader != value)
                {
                    this._pageOneHeader = value;
                    this.RaisePropertyChanged("PageOneHeader");
                }
            }
        }

        /// <summary>
        /// Gets or sets page one description of the UI to be shown
        /// </summary>
        public string PageOneDescription
        {
            get
            {
                return this._pageOneDescription;
            }

            set
            {
                if (this._pageOneDescription != value)
                {
                    this._pageOneDescription = value;
                    this.RaisePropertyChanged("PageOneDescription");
                }
            }
        }

        /// <summary>
        /// Gets or sets page one description two of the UI to be shown
        /// </summary>
        public string PageOneDescriptionTwo
        {
            get
            {
                return this._pageOneDescriptionTwo;
            }

            set
            {
                if (this._pageOneDescriptionTwo != value)
                {
                    this._pageOneDescriptionTwo = value;
                    this.RaisePropertyChanged("PageOneDescriptionTwo");
                }
            }
        }

        /// <summary>
        /// Gets or sets pageTwoHeader of the UI to be shown
        /// </summary>
        public string PageTwoHeader
        {
            get
            {
                return this._pageTwoHeader;
            }

            set
            {
                if (this._pageTwoHeader != value)
                {
                    this._pageTwoHeader = value;
                    this.RaisePropertyChanged("PageTwoHeader");
                }
            }
        }

        /// <summary>
        /// Gets or sets pageTwoText of the UI to be shown
        /// </summary>
        public string PageTwoDescription
        {
            get
            {
                return this._pageTwoDescription;
            }

            set
            {
                if (this._pageTwoDescription != value)
                {
                    this._pageTwoDescription = value;
                    this.RaisePropertyChanged("PageTwoDescription");
                }
            }
        }

        /// <summary>
        /// Gets or sets page two description two of the UI to be shown
        /// </summary>
        public string PageTwoDescriptionTwo
        {
            get
            {
                return this._pageTwoDescriptionTwo;
            }

            set
            {
                if (this._pageTwoDescriptionTwo != value)
                {
                    this._pageTwoDescriptionTwo = value;
                    this.RaisePropertyChanged("PageTwoDescriptionTwo");
                }
            }
        }

        /// <summary>
        /// Gets or sets open Vantage text in the UI
        /// </summary>
        public string OpenVantage
        {
            get
            {
                return this._openVantage;
            }

            set
            {
                if (this._openVantage != value)
                {
                    this._openVantage = value;
                    this.RaisePropertyChanged("OpenVantage");
                }
            }
        }

        /// <summary>
        /// Gets or sets the checkbox text that must be shown in the UI
        /// </summary>
        public string CheckBoxText
        {
            get
            {
                return this._checkBoxText;
            }

            set
            {
                if (this._checkBoxText != value)
                {
                    this._checkBoxText = value;
                    this.RaisePropertyChanged("CheckBoxText");
                }
            }
        }

        /// <summary>
        /// Gets or sets the middle of the checkbox text that must be shown in the UI
        /// </summary>
        public string CheckBoxMiddleText
        {
            get
            {
                return this._checkBoxMiddleText;
            }

            set
            {
                if (this._checkBoxMiddleText != value)
                {
                    this._checkBoxMiddleText = value;
                    this.RaisePropertyChanged("CheckBoxMiddleText");
                }
            }
        }

        /// <summary>
        /// Gets or sets ending of the checkbox text that must be shown in the UI
        /// </summary>
        public string CheckBoxEndText
        {
            get
            {
                return this._checkBoxEndText;
            }

            set
            {
                if (this._checkBoxEndText != value)
                {
                    this._checkBoxEndText = value;
                    this.RaisePropertyChanged("CheckBoxEndText");
                }
            }
        }

        /// <summary>
        /// Gets or sets UserAcceptanceText text of the UI to be shown
        /// </summary>
        public string UserAcceptanceText
        {
            get
            {
                return this._userAcceptanceText;
            }

            set
            {
                if (this._userAcceptanceText != value)
                {
                    this._userAcceptanceText = value;
                    this.RaisePropertyChanged("UserAcceptanceText");
                }
            }
        }

        /// <summary>
        /// Gets or sets hyperLinkText1 text of the UI to be shown
        /// </summary>
        public string HyperLinkText1
        {
            get
            {
                return this._hyperLinkText1;
            }

            set
            {
                if (this._hyperLinkText1 != value)
                {
                    this._hyperLinkText1 = value;
                    this.RaisePropertyChanged("HyperLinkText1");
                }
            }
        }

        /// <summary>
        /// Gets or sets hyperLinkText2 text of the UI to be shown
        /// </summary>
        public string HyperLinkText2
        {
            get
            {
                return this._hyperLinkText2;
            }

            set
            {
                if (this._hyperLinkText2 != value)
                {
                    this._hyperLinkText2 = value;
                    this.RaisePropertyChanged("HyperLinkText2");
                }
            }
        }

        /// <summary>
        /// Gets or sets hyperLinkText3 text of the UI to be shown
        /// </summary>
        public string HyperLinkText3
        {
            get
            {
                return this._hyperLinkText3;
            }

            set
            {
                if (this._hyperLinkText3 != value)
                {
                    this._hyperLinkText3 = value;
                    this.RaisePropertyChanged("HyperLinkText3");
                }
            }
        }

        /// <summary>
        /// Gets or sets HyperLinkAddress1
        /// </summary>
        public string HyperLinkAddress1
        {
            get
            {
                return this._hyperLinkAddress1;
            }

            set
            {
                if (this._hyperLinkAddress1 != value)
                {
                    this._hyperLinkAddress1 = value;
                    this.RaisePropertyChanged("HyperLinkAddress1");
                }
            }
        }

        /// <summary>
        /// Gets or sets HyperLinkAddress2
        /// </summary>
        public string HyperLinkAddress2
        {
            get
            {
                return this._hyperLinkAddress2;
            }

            set
            {
                if (this._hyperLinkAddress2 != value)
                {
                    this._hyperLinkAddress2 = value;
                    this.RaisePropertyChanged("HyperLinkAddress2");
                }
            }
        }

        /// <summary>
        /// Gets or sets HyperLinkAddress3
        /// </summary>
        public string HyperLinkAddress3
        {
            get
            {
                return this._hyperLinkAddress3;
            }

            set
            {
                if (this._hyperLinkAddress3 != value)
                {
                    this._hyperLinkAddress3 = value;
                    this.RaisePropertyChanged("HyperLinkAddress3");
                }
            }
        }

        /// <summary>
        /// Gets or sets finish text of the UI to be shown
        /// </summary>
        public string FinishText
        {
            get
            {
                return this._finishText;
            }

            set
            {
                if (this._finishText != value)
                {
                    this._finishText = value;
                    this.RaisePropertyChanged("FinishText");
                }
            }
        }

        /// <summary>
        /// Gets or sets the BrowserOptionText text that must be shown in the UI
        /// </summary>
        public string BrowserOptionText
        {
            get
            {
                return this._browserOptionText;
            }

            set
            {
                if (this._browserOptionText != value)
                {
                    this._browserOptionText = value;
                    this.RaisePropertyChanged("BrowserOptionText");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value whether SL&Recs was checked or not
        /// </summary>
        public bool IsSLRecsChecked
        {
            get
            {
                return this._isSLRecsChecked;
            }

            set
            {
                if (this._isSLRecsChecked != value)
                {
                    this._isSLRecsChecked = value;
                    this.RaisePropertyChanged("IsSLRecsChecked");
                }
            }
        }

        /// <summary>
        /// Gets or sets the visibility of the CTA feature demo link
        /// </summary>
        public bool IsHyperLink3Visible
        {
            get
            {
                return this._isHyperLink3Visible;
            }

            set
            {
                if (this._isHyperLink3Visible != value)
                {
                    this._isHyperLink3Visible = value;
                    this.RaisePropertyChanged("IsHyperLink3Visible");
                }
            }
        }

        /// <summary>
        /// Gets or sets the value in which screen to be shown
        /// </summary>
        public bool IsPageOne
        {
            get
            {
                return this._isPageOne;
            }

            set
            {
                if (this._isPageOne != value)
                {
                    this._isPageOne = value;
                    this.RaisePropertyChanged("IsPageOne");
                    // The focus event fires only on the switch to page two, after the property
                    // change, so the view has already shown that page before focus is moved.
                    if (!this._isPageOne)
                    {
                        this.ButtonFocusHandle?.Invoke();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the image URL in the UI
        /// </summary>
        public string PreviewImageURL
        {
            get
            {
                return this._previewimageURL;
            }

            set
            {
                if (this._previewimageURL != value)
                {
                    this._previewimageURL = value;
                    // The flag is set before ShowImageHandle runs so handlers see it as true. It
                    // is never set back to false when the URL becomes empty.
                    if (!string.IsNullOrEmpty(this._previewimageURL))
                    {
                        this.IsPreviewURLExists = true;
                        this.ShowImageHandle?.Invoke();
                    }

                    // The property change is raised last, after the image handler.
                    this.RaisePropertyChanged("PreviewImageURL");
                }
            }
        }

        /// <summary>
        /// Gets or sets the value whether preview URL exists or not
        /// </summary>
        public bool IsPreviewURLExists
        {
            get
            {
                return this._issPreviewURLExists;
            }

            set
            {
                if (this._issPreviewURLExists != value)
                {
                    this._issPreviewURLExists = value;
                    this.RaisePropertyChanged("IsPreviewURLExists");
                }
            }
        }

        /// <summary>
        /// Gets or sets the image caption in the UI
        /// </summary>
        public string ImageCaption
        {
            get
            {
                return this._imageCaption;
            }

            set
            {
                if (this._imageCaption != value)
                {
                    this._imageCaption = value;
                    this.RaisePropertyChanged("ImageCaption");
                }
            }
        }

        /// <summary>
        /// Gets or sets the friendly name of the SL&Rec type
        /// </summary>
        public string FriendlyName
        {
            get
            {
                return this._friendlyName;
            }

            set
            {
                if (this._friendlyName != value)
                {
                    this._friendlyName = value;
                    this.RaisePropertyChanged("FriendlyName");
                }
            }
        }

        /// <summary>
        /// Gets or sets page one option list object
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Evritra.Messaging.Desktop.Ui.ViewModel.Messaging.SLRecsOptionViewModel> PageOneOptionList
        {
            get
            {
                return this._pageOneOptionList;
            }

            set
            {
                if (this._pageOneOptionList != value)
                {
                    this._pageOneOptionList = value;
                    this.RaisePropertyChanged("PageOneOptionList");
                }
            }
        }

        /// <summary>
        /// Gets or sets page two option list object
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Evritra.Messaging.Desktop.Ui.ViewModel.Messaging.SLRecsOptionViewModel> PageTwoOptionList
        {
            get
            {
                return this._pageTwoOptionList;
            }

            set
            {
                if (this._pageTwoOptionList != value)
                {
                    this._pageTwoOptionList = value;
                    this.RaisePropertyChanged("PageTwoOptionList");
                }
            }
        }

        /// <summary>
        /// Gets or sets GridMargin
        /// </summary>
        public System.Windows.Thickness GridMargin
        {
            get
            {
                return this._gridMargin;
            }

            set
            {
                if (this._gridMargin != value)
                {
                    this._gridMargin = value;
                    this.RaisePropertyChanged("GridMargin");
                }
            }
        }

        /// <summary>
        /// Gets the open Vantage command
        /// </summary>
        public Evritra.Messaging.Desktop.Ui.Utilities.Mvvm.RelayCommand OpenVantageClickCommand
        {
            get
            {
                return this._openVantageClickCommand ??
                       (this._openVantageClickCommand =
                           new Evritra.Messaging.Desktop.Ui.Utilities.Mvvm.RelayCommand(
                               () =>
                               {
                                   try
                                   {
                                       // Protocol is validated before Process.Start, which would
                                       // otherwise launch whatever the message supplied. An
                                       // invalid value is only logged.
                                       if (Evritra.Messaging.Desktop.Ui.Utilities.ProtocolValidator.IsValidProtocol(this.Protocol))
                                       {
                                           System.Diagnostics.Process.Start(this.Protocol);
                                       }
                                       else
                                       {
                                           VantageService.Utilities.LogUtil.Logger.Error($"Failed to launch protocol since {this.Protocol} is not valid.");
                                       }
                                   }
                                   catch (System.Exception ex)
                                   {
                                       VantageService.Utilities.LogUtil.Logger.Error("Failed to launch vantage. ErrMsg:" + ex.Message);
                                   }
                               },
                              () =>
                              {
                                  // The command is enabled only when Protocol has non-whitespace
                                  // text.
                                  if (!string.IsNullOrWhiteSpace(this.Protocol))
                                  {
                                      return true;
                                  }

                                  return false;
                              }));
            }
        }

        /// <summary>
        /// gets or sets message protocol in the UI
        /// </summary>
        public string Protocol { get; private set; }

        /// <summary>
        /// Gets or sets the record hyperlink1 command
        /// </summary>
        public Evritra.Messaging.Desktop.Ui.Utilities.Mvvm.RelayCommand HyperLinkClickCommand1
        {
            get
            {
                return this._hyperLinkClickCommand1 ??
                       (this._hyperLinkClickCommand1 =
                           new Evritra.Messaging.Desktop.Ui.Utilities.Mvvm.RelayCommand(
                               () =>
                               {
                                   try
                                   {
                                       // An empty address makes the click do nothing. The address
                                       // is validated before launching, and any launch failure is
                                       // logged, not thrown.
                                       if (!string.IsNullOrWhiteSpace(this.HyperLinkAddress1))
                                       {
                                           if (Evritra.Messaging.Desktop.Ui.Utilities.ProtocolValidator.IsValidProtocol(this.HyperLinkAddress1))
                                           {
                                               System.Diagnostics.Process.Start(this.HyperLinkAddress1);
                                           }
                                           else
                                           {
                                               VantageService.Utilities.LogUtil.Logger.Error($"Failed to launch hyperlink1 since {this.HyperLinkAddress1} is not valid.");
                                           }
                                       }
                                   }
                                   catch (System.Exception ex)
                                   {
                                       VantageService.Utilities.LogUtil.Logger.Error("Failed to launch " + this.HyperLinkAddress1 + ". ErrMsg:" + ex.Message);
                                   }
                               },
                              () =>
                              {
                                  // This command is always executable. A missing address is
                                  // handled inside the action instead.
                                  return true;
                              }));
            }
        }

        /// <summary>
        /// Gets or sets the recomandation hyper link2 command
        /// </summary>
        public Evritra.Messaging.Desktop.Ui.Utilities.Mvvm.RelayCommand HyperLinkClickCommand2
        {
            get
            {
                return this._hyperLinkClickCommand2 ??
                       (this._hyperLinkClickCommand2 =
                           new Evritra.Messaging.Desktop.Ui.Utilities.Mvvm.RelayCommand(
                               () =>
                               {
                                   try
                                   {
                                       // Same rule as link one: skip when empty, validate, then
                                       // launch, and log on failure.
                                       if (!string.IsNullOrWhiteSpace(this.HyperLinkAddress2))
                                       {
                                           if (Evritra.Messaging.Desktop.Ui.Utilities.ProtocolValidator.IsValidProtocol(this.HyperLinkAddress2))
                                           {
                                               System.Diagnostics.Process.Start(this.HyperLinkAddress2);
                                           }
                                           else
                                           {
                                               VantageService.Utilities.LogUtil.Logger.Error($"Failed to launch hyperlink1 since {this.HyperLinkAddress2} is not valid.");
                                           }
                                       }
                                   }
                                   catch (System.Exception ex)
                                   {
                                       VantageService.Utilities.LogUtil.Logger.Error("Failed to launch " + this.HyperLinkAddress2 + ". ErrMsg:" + ex.Message);
                                   }
                               },
                              () =>
                              {
                                  return true;
                              }));
            }
        }

        /// <summary>
        /// Gets or sets the recomandation hyper link3 command
        /// </summary>
        public Evritra.Messaging.Desktop.Ui.Utilities.Mvvm.RelayCommand HyperLinkClickCommand3
        {
            get
            {
                return this._hyperLinkClickCommand3 ??
                       (this._hyperLinkClickCommand3 =
                           new Evritra.Messaging.Desktop.Ui.Utilities.Mvvm.RelayCommand(
                               () =>
                               {
                                   try
                                   {
                                       // Same rule as link one: skip when empty, validate, then
                                       // launch, and log on failure.
                                       if (!string.IsNullOrWhiteSpace(this.HyperLinkAddress3))
                                       {
                                           if (Evritra.Messaging.Desktop.Ui.Utilities.ProtocolValidator.IsValidProtocol(this.HyperLinkAddress3))
                                           {
                                               System.Diagnostics.Process.Start(this.HyperLinkAddress3);
                                           }
                                           else
                                           {
                                               VantageService.Utilities.LogUtil.Logger.Error($"Failed to launch hyperlink1 since {this.HyperLinkAddress3} is not valid.");
                                           }
                                       }
                                   }
                                   catch (System.Exception ex)
                                   {
                                       VantageService.Utilities.LogUtil.Logger.Error("Failed to launch " + this.HyperLinkAddress3 + ". ErrMsg:" + ex.Message);
                                   }
                               },
                              () =>
                              {
                                  return true;
                              }));
            }
        }

        /// <summary>
        /// To initialize the launch of UI
        /// </summary>
        public void Initialize()
        {
            // The order matters: ProcessMessages fills FriendlyName and the starting page, and
            // SendUIShownStatus reads both to build its parameter.
            this.ProcessMessages();
            this.SendUIShownStatus();
        }

        /// <summary>
        /// To check the parameters and pass on the values to the XAML page
        /// </summary>
        public void ProcessMessages()
        {
            // GetSLRecsNextMessage may return null. In that case nothing is bound and no display
            // telemetry is logged, but Initialize still calls SendUIShownStatus.
            Evritra.Messaging.Desktop.Agent.Model.SLRecsMessage sLRecsMessage = this._messageManager.GetSLRecsNextMessage();
            if (sLRecsMessage != null)
            {
                Evritra.Messaging.Desktop.Agent.Model.Page pageone = sLRecsMessage.PageOne;
                Evritra.Messaging.Desktop.Agent.Model.Page pagetwo = sLRecsMessage.PageTwo;
                // This two-page type is matched case-insensitively. A FriendlyName matching none
                // of the three names binds nothing, yet still logs the display event below.
                if (sLRecsMessage.FriendlyName.Equals("Vantage.SLRecs", System.StringComparison.OrdinalIgnoreCase))
                {
                    string pageToLoad = this._slRecsRegistry.GetPageToLoad();
                    // A missing or empty registry value means page one. Any value other than
                    // "PageOne", compared case-insensitively, opens directly on page two.
                    if (string.IsNullOrEmpty(pageToLoad) || pageToLoad.Equals("PageOne", System.StringComparison.OrdinalIgnoreCase))
                    {
                        // IsPageOne and _pageNumber must change together. _pageNumber is what the
                        // shown, dismissed and timeout reports carry, while IsPageOne drives the
                        // view.
                        this.IsPageOne = true;
                        this._pageNumber = 1;
                    }
                    else
                    {
                        this.IsPageOne = false;
                        this._pageNumber = 2;
                    }

                    this.FriendlyName = sLRecsMessage.FriendlyName;
                    this.MessageID = sLRecsMessage.Id;
                    this.Title = sLRecsMessage.Title;
                    this.PageOneHeader = pageone?.Header;
                    this.PageOneDescription = pageone?.Description;
                    this.PageOneDescriptionTwo = pageone?.DescriptionTwo;
                    if (pageone != null && pageone.OptionList.Any())
                    {
                        foreach (GenericMessagingAddin.Shared.CoreTypes.Contracts.Messaging.Delivery.Option option in sLRecsMessage.PageOneOptionList)
                        {
                            // Every option receives CloseAction so it can close the window.
                            // Closing through it suppresses the user-dismissed report.
                            Evritra.Messaging.Desktop.Ui.ViewModel.Messaging.SLRecsOptionViewModel newObject = new Evritra.Messaging.Desktop.Ui.ViewModel.Messaging.SLRecsOptionViewModel(
                                                    sLRecsMessage.Id,
                                                    option,
                                                    this._messageManager,
                                                    sLRecsMessage.AppId,
                                                    sLRecsMessage.FriendlyName,
                                                    sLRecsMessage.SessionId,
                                                    this.CloseAction);
                            this.PageOneOptionList.Add(newObject);
                            // Only page one options get the click handler, so choosing any page
                            // one option moves the view to page two via ShowHidePage. Page two
                            // options only carry CloseAction.
                            newObject.ClickHandle += this.ShowHidePage;
                        }
                    }

                    this.PageTwoHeader = pagetwo?.Header;
                    this.PageTwoDescription = pagetwo?.Description;
                    this.PageTwoDescriptionTwo = pagetwo?.DescriptionTwo;
                    if (pagetwo != null && pagetwo.OptionList.Any())
                    {
                        foreach (GenericMessagingAddin.Shared.CoreTypes.Contracts.Messaging.Delivery.Option option in sLRecsMessage.PageTwoOptionList)
                        {
                            Evritra.Messaging.Desktop.Ui.ViewModel.Messaging.SLRecsOptionViewModel newObject = new Evritra.Messaging.Desktop.Ui.ViewModel.Messaging.SLRecsOptionViewModel(
                                                    sLRecsMessage.Id,
                                                    option,
                                                    this._messageManager,
                                                    sLRecsMessage.AppId,
                                                    sLRecsMessage.FriendlyName,
                                                    sLRecsMessage.SessionId,
                                                    this.CloseAction);
                            this.PageTwoOptionList.Add(newObject);
                        }
                    }

                    // The accompanying text is split on the "{0}", "{1}" and "{2}" markers into
                    // start, middle and end parts for the checkbox label. For example,
                    // "Accept{0}and{1}" has "{0}" at 6 and "{1}" at 12, with no "{2}". That gives
                    // CheckBoxText "Accept", a middle Substring(9, 12 - 9) of "and", and no end
                    // text.
                    string checkBoxAccompanyingText = pagetwo?.CheckBoxAccompanyingText;
                    if (!string.IsNullOrEmpty(checkBoxAccompanyingText))
                    {
                        int firstMarkerIndex = checkBoxAccompanyingText.IndexOf("{0}");
                        int secondMarkerIndex = checkBoxAccompanyingText.IndexOf("{1}");
                        int thirdMarkerIndex = checkBoxAccompanyingText.IndexOf("{2}");

                        // IndexOf returns -1 when a marker is absent, so each part is set only
                        // when its marker is found. Parts whose marker is missing keep their
                        // earlier value, null on first load.
                        if (checkBoxAccompanyingText.Length > firstMarkerIndex && firstMarkerIndex >= 0)
                        {
                            this.CheckBoxText = checkBoxAccompanyingText.Substring(0, firstMarkerIndex);
                            this.CheckBoxText = this.CheckBoxText.Trim();
                        }

                        // When "{2}" is present, the middle text is taken by the first branch of
                        // the conditional. Otherwise it is the text between the end of "{0}" and
                        // the start of "{1}".
                        if (checkBoxAccompanyingText.Length >= (secondMarkerIndex + 3) && secondMarkerIndex >= 0)
                        {
                            this.CheckBoxMiddleText = thirdMarkerIndex > 0 ? checkBoxAccompanyingText.Substring(firstMarkerIndex + 3, thirdMarkerIndex - (firstMarkerIndex + 3)) : checkBoxAccompanyingText.Substring(firstMarkerIndex + 3, secondMarkerIndex - (firstMarkerIndex + 3));
                            this.CheckBoxMiddleText = this.CheckBoxMiddleText.Trim();
                        }

                        // The end part is everything after the three characters of "{2}". A marker
                        // at the very end yields an empty string.
                        if (checkBoxAccompanyingText.Length >= (thirdMarkerIndex + 3) && thirdMarkerIndex >= 0)
                        {
                            this.CheckBoxEndText = checkBoxAccompanyingText.Substring(thirdMarkerIndex + 3);
                            this.CheckBoxEndText = this.CheckBoxEndText.Trim();
                        }
                    }

                    this.BrowserOptionText = pagetwo?.CheckBoxText;
                    // UserAcceptanceText keeps the whole unsplit text, markers included, alongside
                    // the three split parts.
                    this.UserAcceptanceText = pagetwo?.CheckBoxAccompanyingText;
                    this.HyperLinkText1 = pagetwo?.HyperlinkOneText;
                    this.HyperLinkText2 = pagetwo?.HyperlinkTwoText;
                    this.OpenVantage = pagetwo?.HyperlinkDescriptionText;
                    this.HyperLinkAddress3 = pagetwo?.HyperlinkThreeAddress;
                    this.HyperLinkAddress1 = pagetwo?.HyperlinkOneAddress;
                    this.HyperLinkAddress2 = pagetwo?.HyperlinkTwoAddress;
                    // A link three text of "_" hides the link even when an address is given. An
                    // empty or null text also leaves it hidden and HyperLinkText3 unset.
                    if (!string.IsNullOrEmpty(pagetwo?.HyperlinkThreeText))
                    {
                        if (pagetwo?.HyperlinkThreeText != "_")
                        {
                            this.HyperLinkText3 = pagetwo?.HyperlinkThreeText;
                            // IsHyperLink3Visible starts false and is only ever set to true here.
                            this.IsHyperLink3Visible = true;
                        }
                    }

                    // Protocol also controls whether OpenVantageClickCommand can run, so a missing
                    // page two address disables that command.
                    this.Protocol = pagetwo?.HyperlinkDescriptionAddress;
                }
                else if (sLRecsMessage.FriendlyName.Equals("Vantage.SLRecs.OnePage", System.StringComparison.OrdinalIgnoreCase) || sLRecsMessage.FriendlyName.Equals("Vantage.SLRecs.OnePageNoVantage", System.StringComparison.OrdinalIgnoreCase))
                {
                    this.MessageID = sLRecsMessage.Id;
                    this.Title = sLRecsMessage.Title;
                    this.FriendlyName = sLRecsMessage.FriendlyName;

                    // The one-page variants bind only page two text and options. Page one supplies
                    // just the preview image address and caption, and IsPageOne is left at its
                    // default of false.
                    this.PageTwoHeader = pagetwo?.Header;
                    this.PageTwoDescription = pagetwo?.Description;
                    this.PageTwoDescriptionTwo = pagetwo?.DescriptionTwo;
                    if (pagetwo != null && pagetwo.OptionList.Any())
                    {
                        foreach (GenericMessagingAddin.Shared.CoreTypes.Contracts.Messaging.Delivery.Option option in sLRecsMessage.PageTwoOptionList)
                        {
                            Evritra.Messaging.Desktop.Ui.ViewModel.Messaging.SLRecsOptionViewModel newObject = new Evritra.Messaging.Desktop.Ui.ViewModel.Messaging.SLRecsOptionViewModel(
                                                    sLRecsMessage.Id,
                                                    option,
                                                    this._messageManager,
                                                    sLRecsMessage.AppId,
                                                    sLRecsMessage.FriendlyName,
                                                    sLRecsMessage.SessionId,
                                                    this.CloseAction);
                            this.PageTwoOptionList.Add(newObject);
                        }
                    }

                    // The default packaged image is used when page one has no address, so the
                    // preview image is always set for the one-page variants.
                    this.PreviewImageURL = !string.IsNullOrEmpty(pageone?.HyperlinkDescriptionAddress) ? pageone?.HyperlinkDescriptionAddress : DefaultBingUri;
                    // Like the surrounding lines, this reads page one with a null check, so a
                    // missing page one leaves the caption null.
                    this.ImageCaption = pageone?.HyperlinkDescriptionText;
                    string checkBoxAccompanyingText = pagetwo?.CheckBoxAccompanyingText;
                    if (!string.IsNullOrEmpty(checkBoxAccompanyingText))
                    {
                        int firstMarkerIndex = checkBoxAccompanyingText.IndexOf("{0}");
                        int secondMarkerIndex = checkBoxAccompanyingText.IndexOf("{1}");
                        int thirdMarkerIndex = checkBoxAccompanyingText.IndexOf("{2}");

                        if (checkBoxAccompanyingText.Length > firstMarkerIndex && firstMarkerIndex >= 0)
                        {
                            this.CheckBoxText = checkBoxAccompanyingText.Substring(0, firstMarkerIndex);
                            this.CheckBoxText = this.CheckBoxText.Trim();
                        }

                        if (checkBoxAccompanyingText.Length >= (secondMarkerIndex + 3) && secondMarkerIndex >= 0)
                        {
                            this.CheckBoxMiddleText = thirdMarkerIndex > 0 ? checkBoxAccompanyingText.Substring(firstMarkerIndex + 3, thirdMarkerIndex - (firstMarkerIndex + 3)) : checkBoxAccompanyingText.Substring(firstMarkerIndex + 3, secondMarkerIndex - (firstMarkerIndex + 3));
                            this.CheckBoxMiddleText = this.CheckBoxMiddleText.Trim();
                        }

                        if (checkBoxAccompanyingText.Length >= (thirdMarkerIndex + 3) && thirdMarkerIndex >= 0)
                        {
                            this.CheckBoxEndText = checkBoxAccompanyingText.Substring(thirdMarkerIndex + 3);
                            this.CheckBoxEndText = this.CheckBoxEndText.Trim();
                        }
                    }

                    this.BrowserOptionText = pagetwo?.CheckBoxText;
                    this.UserAcceptanceText = pagetwo?.CheckBoxAccompanyingText;
                    this.HyperLinkText1 = pagetwo?.HyperlinkOneText;
                    this.HyperLinkText2 = pagetwo?.HyperlinkTwoText;
                    this.OpenVantage = pagetwo?.HyperlinkDescriptionText;
                    this.HyperLinkAddress3 = pagetwo?.HyperlinkThreeAddress;
                    this.HyperLinkAddress1 = pagetwo?.HyperlinkOneAddress;
                    this.HyperLinkAddress2 = pagetwo?.HyperlinkTwoAddress;
                    if (!string.IsNullOrEmpty(pagetwo?.HyperlinkThreeText))
                    {
                        if (pagetwo?.HyperlinkThreeText != "_")
                        {
                            this.HyperLinkText3 = pagetwo?.HyperlinkThreeText;
                            this.IsHyperLink3Visible = true;
                        }
                    }

                    this.Protocol = pagetwo?.HyperlinkDescriptionAddress;
                }

                // The display event is logged for every non-null message, whatever its
                // FriendlyName.
                GenericMessagingAddin.Shared.Telemetry.MessagingEvent mEvent = GenericMessagingAddin.Shared.Telemetry.EventFactory.CreateCriticalPopupDisplayEvent(sLRecsMessage.AppId, System.Convert.ToString(sLRecsMessage.Id), sLRecsMessage.FriendlyName, sLRecsMessage.SessionId);
                GenericMessagingAddin.Shared.Telemetry.EventLogger.GetInstance().Log(mEvent);
            }
        }

        /// <summary>
        /// To open the recommendations page after clicking next from the first page
        /// </summary>
        /// <param name="sLRecsOptionViewModel">Object of SLRecsOptionViewModel</param>
        /// <param name="e">Contains the state information and event data</param>
        public void ShowHidePage(Evritra.Messaging.Desktop.Ui.ViewModel.Messaging.SLRecsOptionViewModel sLRecsOptionViewModel, System.EventArgs e)
        {
            // Reached from a page one option click. It keeps IsPageOne and _pageNumber in step for
            // the later status reports.
            this.IsPageOne = false;
            this._pageNumber = 2;
        }

        /// <summary>
        /// To update the UI status when the close button is clicked
        /// </summary>
        public void SendUIDismissedStatus()
        {
            try
            {
                string eventParamForPlugin = string.Empty;
                // The page suffix is added only when FriendlyName matches "Vantage.SLRecs"
                // exactly, including case, although ProcessMessages matches it case-insensitively.
                // A null FriendlyName, when no message was loaded, throws here and is caught and
                // logged below. For example, a user close on page two sends the UIDismissedByUser
                // value followed by ".2".
                eventParamForPlugin = this.FriendlyName.Equals("Vantage.SLRecs") ? $"{Evritra.Messaging.Desktop.Ui.ViewModel.Messaging.UIResult.UIDismissedByUser}.{this._pageNumber}" : $"{Evritra.Messaging.Desktop.Ui.ViewModel.Messaging.UIResult.UIDismissedByUser}";

                // IsUICloseClicked starts as true and only CloseAction sets it to false. The
                // user-dismissed result is therefore sent only when the window was closed some
                // other way than through CloseAction.
                if (this.IsUICloseClicked)
                {
                    this._messageManager.SLRecsSetResult(
                        this.MessageID,
                        new Evritra.Messaging.Desktop.Agent.Model.DesktopResult
                        {
                            DesktopDisplayResult = Agent.Model.DesktopDisplayResult.UIDismissedByUser,
                            EventPlugin = "EvritraCompanionAppPlugin",
                            EventParamForPlugin = eventParamForPlugin
                        });
                }
            }
            catch (System.Exception ex)
            {
                VantageService.Utilities.LogUtil.Logger.Error("Exception while sending UI dismissed status to companion app plugin. ErrMsg:" + ex.Message);
            }
        }

        /// <summary>
        /// To close the UI after clicking close button
        /// </summary>
        private void CloseAction()
        {
            try
            {
                // With no window nothing is closed and IsUICloseClicked stays true.
                if (this._window != null)
                {
                    // The flag is cleared before Close so any dismissed-status reporting tied to
                    // the window closing sees false. Closes made here, whether by an option, a
                    // timeout or this method, are never reported as UIDismissedByUser. Only a
                    // close that bypasses CloseAction leaves the flag at its initial true.
                    this.IsUICloseClicked = false;
                    this._window.Close();
                    VantageService.Utilities.LogUtil.Logger.Info("Closing GUI window");
                }
            }
            catch (System.Exception ex)
            {
                VantageService.Utilities.LogUtil.Logger.Error("Exception occured while trying to close window. ErrMsg:" + ex.Message);
            }
        }

        /// <summary>
        /// To update the UI status when the UI timeouts
        /// </summary>
        private void SendUITimeOutStatus()
        {
            try
            {
                VantageService.Utilities.LogUtil.Logger.Info("Sending Timeout Status to API");
                string eventParamForPlugin = string.Empty;
                // The same exact-case match as in SendUIDismissedStatus decides whether the page
                // number is appended. The one-page variants send the bare UIDismissedByTimeout
                // value.
                if (this.FriendlyName.Equals("Vantage.SLRecs"))
                {
                    eventParamForPlugin = $"{Evritra.Messaging.Desktop.Ui.ViewModel.Messaging.UIResult.UIDismissedByTimeout}.{this._pageNumber}";
                }
                else
                {
                    eventParamForPlugin = $"{Evritra.Messaging.Desktop.Ui.ViewModel.Messaging.UIResult.UIDismissedByTimeout}";
                }

                // The result is sent to the message manager first, then the companion
                // notification, then the close. If SLRecsSetResult throws, the catch below skips
                // both the notification and the close.
                this._messageManager.SLRecsSetResult(
                    this.MessageID,
                    new Evritra.Messaging.Desktop.Agent.Model.DesktopResult
                    {
                        DesktopDisplayResult = Agent.Model.DesktopDisplayResult.UIDismissedByTimeout,
                        EventPlugin = "EvritraCompanionAppPlugin",
                        EventParamForPlugin = eventParamForPlugin
                    });
                // The timeout notification is sent with the same parameter as the result,
                // including the page suffix for the two-page type.
                SLRecs.SLRecsNotificationResponder slRecsNotification = new SLRecs.SLRecsNotificationResponder();
                slRecsNotification.ReceiveNotification("timeout", eventParamForPlugin);
                // The close is queued on the window dispatcher, not called directly, because this
                // handler is invoked by the lifetime manager. CloseAction clears IsUICloseClicked,
                // so a later SendUIDismissedStatus does not also report a dismissal by the user
                // after the timeout result.
                this._window.Dispatcher.BeginInvoke((System.Action)this.CloseAction);
            }
            catch (System.Exception ex)
            {
                VantageService.Utilities.LogUtil.Logger.Error("Exception while sending UI dismissed status by system to companion app plugin. ErrMsg:" + ex.Message);
            }
        }

        /// <summary>
        /// To send the displayed status of the UI
        /// </summary>
        private void SendUIShownStatus()
        {
            try
            {
                string eventParamForPlugin = string.Empty;
                // FriendlyName and _pageNumber are set by ProcessMessages, which Initialize runs
                // first. With no message, FriendlyName is null, this throws, and the exception is
                // caught and logged. For the two-page type the parameter is "Displayed.1" or
                // "Displayed.2".
                if (this.FriendlyName.Equals("Vantage.SLRecs"))
                {
                    eventParamForPlugin = $"Displayed.{this._pageNumber}";
                }
                else
                {
                    eventParamForPlugin = "Displayed";
                }

                // The shown status goes only to the companion notification responder. No result is
                // set on the message manager here.
                SLRecs.SLRecsNotificationResponder slRecsNotification = new SLRecs.SLRecsNotificationResponder();
                slRecsNotification.ReceiveNotification("Displayed", eventParamForPlugin);
            }
            catch (System.Exception ex)
            {
                VantageService.Utilities.LogUtil.Logger.Error("Exception while sending UI shown status to companion app plugin. ErrMsg:" + ex.Message);
            }
        }
    }
}
