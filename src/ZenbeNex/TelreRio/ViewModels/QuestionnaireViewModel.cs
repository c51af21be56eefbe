/*
 * Holds a questionnaire as a list of groups, tracks which group is shown and validates answers one
 * item or one group at a time. Setting CurrentGroup also notifies its index and the preceding and
 * subsequent flags, which are computed from its position in Groups. Validating a group stores the
 * UniqueId of its first invalid item in ElementHandleClassId. When the household-size answer
 * changes, only as many household-person questions stay available as the new size, and the others
 * are cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenbeNex.TelreRio.Helpers;

namespace ZenbeNex.TelreRio.ViewModels
{
    public class QuestionnaireViewModel : BaseViewModel
    {
        private List<QuestionnaireGroupViewModel> _groups;
        private QuestionnaireGroupViewModel _currentGroup;
        private string _elementHandleClassId;

        public QuestionnaireViewModel ()
        {
        }

        public QuestionnaireHelper Helper { get; set; }

        public int Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public List<QuestionnaireGroupViewModel> Groups
        {
            get => _groups;
            set => SetProperty (ref _groups, value);
        }

        public QuestionnaireGroupViewModel CurrentGroup
        {
            get => _currentGroup;
            // The index and both flags are computed properties without setters, so they are
            // notified here whenever the current group changes.
            set => SetProperty (ref _currentGroup, value, onChanged:() => {
                OnPropertyChanged ("CurrentGroupIndex");
                OnPropertyChanged ("HasPrecedingGroup");
                OnPropertyChanged ("HasSubsequentGroup");
            });
        }

        /// <summary>
        /// Is -1 when Groups is null or when CurrentGroup is not in the list.
        /// </summary>
        public int CurrentGroupIndex => Groups?.IndexOf (CurrentGroup) ?? -1;

        /// <summary>
        /// With 3 groups and index 2, HasPrecedingGroup is true and HasSubsequentGroup is false;
        /// with a single group, both are false.
        /// </summary>
        public bool HasPrecedingGroup => (Groups?.Count > 1) && CurrentGroupIndex > 0;

        public bool HasSubsequentGroup => (Groups?.Count > 1) && CurrentGroupIndex < (Groups.Count - 1);

        public string ElementHandleClassId
        {
            get => _elementHandleClassId;
            set => SetProperty (ref _elementHandleClassId, value);
        }

        /// <summary>
        /// Flattens every group's sections into one sequence of items and is null when Groups is
        /// null.
        /// </summary>
        public IEnumerable<QuestionnaireItemViewModel> Items => Groups?.SelectMany (x => x.ItemSections)?.SelectMany (x => x.Items);

        public void AnswerChanged (QuestionnaireItemViewModel item)
        {
            if (item == null) {
                throw new ArgumentNullException ("item cannot be null");
            }

            if (item.Id == QuestionnaireHelper.MemberProfile.HOUSEHOLD_SIZE_QUESTION_ID) {
                HandleHouseholdSizeChanged (item);
            }
        }

        public string ValidateItem (QuestionnaireItemViewModel item)
        {
            // The item is checked against the values extracted from the whole questionnaire, so
            // rules can depend on other answers; without a Helper, no error message is returned.
            return Helper != null
                ? Helper.Validate (item, Helper.ExtractItemValues (this, true))
                : null;
        }

        public bool ValidateGroup (QuestionnaireGroupViewModel group)
        {
            if (group == null) {
                throw new ArgumentNullException ("group cannot be null");
            }

            var valid = true;

            // Cleared before validation, so a group that turns out valid leaves
            // ElementHandleClassId null.
            ElementHandleClassId = null;
            var elementHandleClassId = default (string);

            var items = @group.ItemSections?.SelectMany (x => x.Items);
            if ((items != null) && (items.Count () > 0)) {
                foreach (var item in items) {
                    // Every item is validated even after a failure, so each item's own validation
                    // state is updated, while only the first failing item's UniqueId is kept.
                    var itemValid = item.Validate ("Answer");
                    if (!itemValid && string.IsNullOrEmpty (elementHandleClassId)) {
                        elementHandleClassId = item.UniqueId;
                    }
                    valid &= itemValid;
                }
            }

            ElementHandleClassId = elementHandleClassId;

            return valid;
        }

        private void HandleHouseholdSizeChanged (QuestionnaireItemViewModel item)
        {
            // A null or non-numeric answer leaves householdSize at 0, which makes every
            // household-person question unavailable.
            int.TryParse (item.Answer ?? string.Empty, out int householdSize);

            var memberPersons = Items?
                                .Where (x => QuestionnaireHelper.MemberProfile.HOUSEHOLD_PERSONS.Contains (x.Id))?
                                .OrderBy (x => x.Id)?
                                .ToArray ()
                                ?? Array.Empty<QuestionnaireItemViewModel> ();

            for (var i = 0; i < memberPersons.Length; i++) {
                var memberPerson = memberPersons[i];
                // Items sorted by Id map to household positions; with a size of 2 and four person
                // items, the first two stay available and the last two become unavailable, with
                // their answers cleared.
                memberPerson.IsAvailable = ((i + 1) <= householdSize);
                if (!memberPerson.IsAvailable) {
                    memberPerson.Answer = null;
                }
            }
        }
    }
}
