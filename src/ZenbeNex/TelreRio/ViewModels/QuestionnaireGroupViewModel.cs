/*
 * View models for a questionnaire: groups hold item sections and sections hold items. Sections
 * that share a SequenceKey form a repeatable run, and a footer section with that key shows or
 * hides them one at a time through its two commands. Each item keeps its answer as a string and
 * reports every real change to the owning QuestionnaireViewModel. An item also asks that view
 * model for its validation message. Image items read their size ratios from the Placeholder text.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Net.Http;
using System.Windows.Input;
using System.ComponentModel;
using Plugin.FirebasePushNotification;
using Xamarin.Forms;
using Xamarin.Essentials;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Helpers;
using MiriRo.ServiceClients;
using MiriRo.ServiceClients.Models;

namespace ZenbeNex.TelreRio.ViewModels
{
    public class QuestionnaireGroupViewModel : BaseViewModel
    {
        // PROPERTIES

        public string Name { get; set; }

        public string Description { get; set; }

        public List<QuestionnaireItemsSectionViewModel> ItemSections { get; set; }
    }

    public class QuestionnaireItemsSectionViewModel : BaseViewModel
    {
        // FIELDS

        protected readonly QuestionnaireViewModel _questionnaireViewModel;
        /// <summary>
        /// Starts false, so every section in a run begins hidden until something sets IsVisible.
        /// </summary>
        private bool _isVisible;

        // CONSTRUCTOR

        public QuestionnaireItemsSectionViewModel(QuestionnaireViewModel questionnaireViewModel)
        {
            _questionnaireViewModel = questionnaireViewModel;
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => this.SetProperty(ref _isVisible, value);
        }
        public string Style { get; set; }

        // PROPERTIES

        public string SequenceKey { get; set; }
        public int SequenceOrdinal { get; set; }
        /// <summary>
        /// Joins the key and the ordinal with an underscore, e.g. key "child" and ordinal 2 give
        /// "child_2".
        /// </summary>
        public string SequenceId => $"{this.SequenceKey}_{this.SequenceOrdinal}";

        public string Name { get; set; }
        public string Description { get; set; }
        public List<QuestionnaireItemViewModel> Items { get; set; }
    }

    public class QuestionnaireItemsSectionFooterViewModel : QuestionnaireItemsSectionViewModel
    {
        // FIELDS

        private readonly List<QuestionnaireItemsSectionViewModel> _sequenceSections;

        // CONSTRUCTOR

        public QuestionnaireItemsSectionFooterViewModel(string key, QuestionnaireViewModel questionnaireViewModel) : base(questionnaireViewModel)
        {
            this.Items = new List<QuestionnaireItemViewModel>();

            this.SequenceKey = key;
            // The list is built once, here, so Groups and their ItemSections must be filled before
            // the footer is created; sections added later are never shown or hidden by it. Other
            // footers with the same key are left out, and the order follows groups, then sections
            // within each group.
            this._sequenceSections = questionnaireViewModel.Groups?.SelectMany(x => x.ItemSections)?.Where(x => x.SequenceKey == key)?.Where(x => !(x is QuestionnaireItemsSectionFooterViewModel))?.ToList()
                                                 ?? new List<QuestionnaireItemsSectionViewModel>();

            // Availability is worked out again only when ChangeCanExecute is called, which each
            // command does for both commands when it finishes.
            this.IncrementCommand = new Command(this.ExecuteIncrementCommand, this.CanExecuteIncrementCommand);
            this.DecrementCommand = new Command(this.ExecuteDecrementCommand, this.CanExecuteDecrementCommand);
        }

        // COMMAND

        public Command IncrementCommand { get; }

        private void ExecuteIncrementCommand()
        {
            // Re-entry guard: a call that arrives while IsBusy is set returns without changing
            // anything.
            if (this.IsBusy)
            {
                return;
            }
            this.IsBusy = true;

            try
            {
                // Shows the first hidden section in order; e.g. with A shown and B and C hidden, B
                // becomes visible.
                var section = this._sequenceSections.FirstOrDefault(x => !x.IsVisible);
                if (section != null)
                {
                    section.IsVisible = true;
                    this._questionnaireViewModel.ElementHandleClassId = "SequenceSectionFooter";
                }
            }
            finally
            {
                this.IsBusy = false;
                // Showing a section changes whether either command can run, so both are
                // re-evaluated.
                this.IncrementCommand.ChangeCanExecute();
                this.DecrementCommand.ChangeCanExecute();
            }
        }

        private bool CanExecuteIncrementCommand()
        {
            // A footer with an empty key or no matching sections disables the command.
            if (!String.IsNullOrEmpty(this.SequenceKey) && this._sequenceSections.Count > 0)
            {
                return this._sequenceSections.Any(x => !x.IsVisible);
            }
            else
            {
                return false;
            }
        }


        // COMMAND

        public Command DecrementCommand { get; }

        private void ExecuteDecrementCommand()
        {
            if (this.IsBusy)
            {
                return;
            }
            this.IsBusy = true;

            try
            {
                // Hides the last visible section, the reverse of the order in which Increment
                // shows sections.
                var section = this._sequenceSections.LastOrDefault(x => x.IsVisible);
                if (section != null)
                {
                    foreach (var item in section.Items)
                    {
                        // Answers are cleared before the section is hidden, so a hidden section
                        // keeps no answer; each change also notifies the questionnaire through the
                        // Answer setter.
                        item.Answer = null;
                        item.AnswerValidationMessage = null;
                    }
                    section.IsVisible = false;
                    this._questionnaireViewModel.ElementHandleClassId = "SequenceSectionFooter";
                }
            }
            finally
            {
                this.IsBusy = false;
                this.DecrementCommand.ChangeCanExecute();
                this.IncrementCommand.ChangeCanExecute();
            }
        }

        private bool CanExecuteDecrementCommand()
        {
            if (!String.IsNullOrEmpty(this.SequenceKey) && this._sequenceSections.Count > 0)
            {
                // Needs more than one visible section, so at least one always stays shown; e.g.
                // two visible allows one more decrement, one visible disables it.
                return this._sequenceSections.Count(x => x.IsVisible) > 1;
            }
            else
            {
                return false;
            }
        }
    }

    public class QuestionnaireItemViewModel : BaseViewModel, IValidatableViewModel
    {
        // FIELDS

        private readonly QuestionnaireViewModel _questionnaireViewModel;
        private string _answer;
        private string _answerValidationMessage;
        /// <summary>
        /// Items start available until something sets IsAvailable to false.
        /// </summary>
        private bool _isAvailable = true;

        public QuestionnaireItemViewModel(QuestionnaireViewModel questionnaireViewModel)
        {
            _questionnaireViewModel = questionnaireViewModel;

            this.ClearAnswerCommand = new Command(this.ExecuteClearAnswerCommand);
        }

        // PROPERTIES

        public string UniqueId => $"QuestionnaireItemInput_{this.Id}";
        public int Id { get; set; }
        public bool IsReadOnly { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ControlType { get; set; }
        public string ControlSize { get; set; }
        public string Placeholder { get; set; }

        public string Answer
        {
            get => _answer;
            // The callback runs only when the value really changes; the questionnaire is told
            // first, then the properties derived from Answer are refreshed.
            set => this.SetProperty(ref _answer, value,
                () =>
                {
                    this._questionnaireViewModel?.AnswerChanged(this);
                    this.OnPropertyChanged(nameof(this.SelectedChoice));
                    this.OnPropertyChanged(nameof(this.CanClearAnswer));
                });
        }

        public string AnswerValidationMessage
        {
            get => _answerValidationMessage;
            set => this.SetProperty(ref _answerValidationMessage, value);
        }

        public QuestionnaireItemChoiceModel SelectedChoice
        {
            // Matches the answer against each choice's value; an answer found in no choice, or a
            // null Choices list, gives null.
            get => this.Choices?.FirstOrDefault(x => x.value == this.Answer);
            // Setting no choice clears the answer to null.
            set => this.Answer = value?.value;
        }

        public List<QuestionnaireItemChoiceModel> Choices { get; set; }

        // METADATA

        public QuestionnaireItemMetaDescriptor MetaDescriptor { get; set; }

        // IMAGE

        public double HeightRatio
        {
            get
            {
                // Only image items qualify; the marker is removed from the placeholder and the
                // remaining text must parse as a number, e.g. "HEIGHTRATIO:1.5" gives 1.5.
                if (this.ControlType == QuestionnaireHelper.CONTROL_TYPE_IMAGE
                    && this.Placeholder != null
                    && this.Placeholder.Contains("HEIGHTRATIO:")
                    && Double.TryParse(this.Placeholder.Replace("HEIGHTRATIO:", String.Empty), System.Globalization.NumberStyles.Float, CultureInfoHelper.en_GB, out double value))
                {
                    return value;
                }

                // 0 stands for no ratio: not an image, no marker, or text that does not parse.
                return 0.0;
            }
        }

        public double WidthRatio
        {
            get
            {
                // Same rule as HeightRatio with the WIDTHRATIO: marker; a placeholder holding both
                // markers parses in neither.
                if (this.ControlType == QuestionnaireHelper.CONTROL_TYPE_IMAGE
                  && this.Placeholder != null
                  && this.Placeholder.Contains("WIDTHRATIO:")
                  && Double.TryParse(this.Placeholder.Replace("WIDTHRATIO:", String.Empty), System.Globalization.NumberStyles.Float, CultureInfoHelper.en_GB, out double value))
                {
                    return value;
                }

                return 0.0;
            }
        }

        // PROPERTIES

        public bool CanClearAnswer => !String.IsNullOrEmpty(this.Answer);

        public bool IsAvailable { get => this._isAvailable; set => this.SetProperty(ref this._isAvailable, value); }

        // COMMANDS

        public Command ClearAnswerCommand { get; }

        private void ExecuteClearAnswerCommand()
        {
            // Validating right after clearing shows a required item's message at once.
            this.Answer = null;
            this.Validate();
        }

        // VALIDATION

        public bool Validate(string propertyName = nameof(Answer))
        {
            // Only Answer is checked; any other property name counts as valid.
            if (propertyName == nameof(Answer))
            {
                this.AnswerValidationMessage = this._questionnaireViewModel.ValidateItem(this);
                return String.IsNullOrEmpty(this.AnswerValidationMessage);
            }

            return true;
        }

        public Command ActionCommand { get; set; }

    }

    public class QuestionnaireItemMetaDescriptor
    {
        /// <summary>
        /// The defaults impose no limits: any length, the full date range and the standard
        /// keyboard.
        /// </summary>
        public int MaxLength { get; set; } = Int32.MaxValue;
        public DateTime MinDate { get; set; } = DateTime.MinValue;
        public DateTime MaxDate { get; set; } = DateTime.MaxValue;
        public Keyboard Keyboard { get; set; } = Keyboard.Default;

        #region Constructor

        public QuestionnaireItemMetaDescriptor()
        {
        }

        #endregion

    }
}
