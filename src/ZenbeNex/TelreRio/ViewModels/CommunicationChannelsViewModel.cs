/*
 * Shows and saves which topic-and-channel combinations the current member allows contact through.
 * LoadData fetches the intro text, the member's restrictions and two code lists. It then builds
 * one ChannelRestrictionTopicViewModel per topic, each holding one ChannelRestrictionViewModel per
 * channel. ExecuteSaveCommand turns every inactive item back into per-channel restriction records
 * and sends them. Loading and saving use separate guard flags, IsInitializing and IsBusy, so each
 * ignores repeat triggers while it runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MiriRo.ServiceClients;
using MiriRo.ServiceClients.Models;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.Stores;
using ZenbeNex.TelreRio.Models;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.ViewModels
{
    public class CommunicationChannelsViewModel : BaseViewModel
    {
        /// <summary>
        /// One entry per topic, in code-list order; rebuilt by LoadData and read by the save
        /// command.
        /// </summary>
        public ObservableCollection<ChannelRestrictionTopicViewModel> ItemTopics { get; } = new ObservableCollection<ChannelRestrictionTopicViewModel>();

        /// <summary>
        /// Code list identifiers passed to GetCodesAsync; the first list returned for each supplies
        /// the channels and the topics.
        /// </summary>
        const int CODE_LIST_CHANNELS_COMMUNICATION = 111;
        const int CODE_LIST_TOPICS = 40;

        private readonly CodebookStore _codebookStore = CodebookStore.Instance;
        private readonly IMemberServicesClient _memberServices = DependencyServiceHelper.MemberServicesClient;
        private readonly ICodeServicesClient _codeServices = DependencyServiceHelper.CodeServicesClient;

        public CommunicationChannelsViewModel()
        {
            InitializeCommand = new Command(async () => await ExecuteInitializeCommand());
            SaveCommand = new Command(async () => await ExecuteSaveCommand());

            // Loading starts as soon as the view model is constructed, so the grid fills without
            // any caller invoking the command.
            InitializeCommand.Execute(null);

            AnalyticsHelper.TrySendEvent("contact_consents", "open_page");
        }

        #region Commands

        public Command InitializeCommand { get; }

        async Task ExecuteInitializeCommand()
        {
            if (IsInitializing)
                return;

            IsInitializing = true;

            try
            {
                if (!ConnectivityHelper.HasInternetAccess)
                {
                    await ConnectivityHelper.ShowNoInternetAccessWarning();
                    return;
                }

                await LoadData();
            }
            catch (Exception ex)
            {
                await ExceptionHelper.TryHandleAsync(ex);
            }
            finally
            {
                IsInitializing = false;
            }
        }

        public Command SaveCommand { get; }

        async Task ExecuteSaveCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                if (!ConnectivityHelper.HasInternetAccess)
                {
                    await ConnectivityHelper.ShowNoInternetAccessWarning();
                    return;
                }

                AnalyticsHelper.TrySendEvent("contact_consents", "save");

                await NavigationHelper.ShowLoadingDialog(true);
                List<ChannelRestrictionModel> restrictions = new List<ChannelRestrictionModel>();
                // Collects each distinct channel id, in ascending order, that has at least one
                // inactive item in any topic.
                foreach (var channelId in ItemTopics.SelectMany(x => x.ChannelItems).Where(x => !x.IsActive).ToArray().Select(x => x.ChannelId).OrderBy(x => x).Distinct())
                {
                    // For that channel, gives the ascending distinct ids of the topics where it is
                    // switched off. Example: with channels 1 and 2, topics 10 and 20, and only
                    // (1,20) and (2,10) off, this yields channel 1 → [20], then channel 2 → [10].
                    var topicIds = ItemTopics.SelectMany(x => x.ChannelItems).Where(x => !x.IsActive).Where(x => x.ChannelId == channelId).ToArray().Select(x => x.TopicId).OrderBy(x => x).Distinct();

                    if (topicIds.Count() != 0)
                        restrictions.Add(new ChannelRestrictionModel()
                        {
                            channelId = channelId,
                            topicIds = topicIds
                        });
                }

                // Sends the list built from the current grid; when every item is active, the list
                // is empty.
                await _memberServices.SetChannelRestrictionsAsync(AuthenticationContext.CurrentMember.Id, restrictions);
                await NavigationHelper.ShowAlertDialog("Akcija uspješna", "Promjene su uspješno spremljene.", StatusStates.Default, null, true, "Zatvori");
            }
            catch (Exception ex)
            {
                await ExceptionHelper.TryHandleAsync(ex);
            }
            finally
            {
                await NavigationHelper.HideLoadingDialog(true);
                IsBusy = false;
            }
        }

        #endregion

        #region Properties

        string _introText;
        public string IntroText
        {
            get { return _introText; }
            set { SetProperty(ref _introText, value); }
        }

        #endregion

        #region Methods

        private async Task LoadData()
        {
            var introContentItem = await _codebookStore.GetContentItem("CommunicationChannelsViewModel.IntroText");
            // A null response falls back to an empty array, so every item loads as active.
            var channelRestrictions = await _memberServices.ChannelRestrictionsAsync(AuthenticationContext.CurrentMember.Id) ?? Array.Empty<ChannelRestrictionModel>();
            // Only the first code list returned is used. A null result yields no channels, and
            // likewise no topics below, which leaves the grid empty.
            var channels = ((await _codeServices.GetCodesAsync(CODE_LIST_CHANNELS_COMMUNICATION))?.FirstOrDefault()?.codeListItems ?? Array.Empty<CodeListItemModel>()).ToList();
            var topics = ((await _codeServices.GetCodesAsync(CODE_LIST_TOPICS))?.FirstOrDefault()?.codeListItems ?? Array.Empty<CodeListItemModel>()).ToList();

            IntroText = introContentItem?.Content;
  
            // Clearing first keeps a repeated load from appending a second copy of every topic.
            ItemTopics.Clear();
            foreach (var topic in topics)
            {
                ChannelRestrictionTopicViewModel channelTopic = new ChannelRestrictionTopicViewModel()
                {
                    Title = topic.name
                };

                foreach (var channel in channels)
                {
                    // IsActive is false only when some restriction for this channel contains this
                    // topic; a restriction with null topicIds counts as listing none. A null
                    // codeListItemId makes .Value throw InvalidOperationException.
                    // ExecuteInitializeCommand catches it, leaving only the topics added so far.
                    var channelItem = new ChannelRestrictionViewModel()
                    {
                        Title = channel.name,
                        ChannelId = channel.codeListItemId.Value,
                        TopicId = topic.codeListItemId.Value,
                        IsActive = channelRestrictions.Where(x => x.channelId == channel.codeListItemId.Value)
                                                       .Where(x => (x.topicIds ?? Array.Empty<int>()).Contains(topic.codeListItemId.Value)).Count() == 0
                    };

                    channelTopic.ChannelItems.Add(channelItem);  
                }

                ItemTopics.Add(channelTopic);
            }
        }

        #endregion
    }
}
