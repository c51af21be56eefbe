/*
 * Chooses a template for questionnaire sections in priority order: footer first, then sequenced
 * sections, then style, with plain Section as the default. Anything that is not a section view
 * model gets Unknown.
 */
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Helpers
{
    public sealed class QuestionnaireItemSectionDataTemplateSelector
        : DataTemplateSelector
    {
        private const string STYLE_GDPR = "gdpr";
        private const string STYLE_CHROMELESS = "chromeless";

        public DataTemplate Unknown { get; set; }

        public DataTemplate Section { get; set; }
        public DataTemplate SectionGDPR { get; set; }
        public DataTemplate SectionChromeless { get; set; }
        public DataTemplate SectionSequence { get; set; }
        public DataTemplate SectionSequenceFooter { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is QuestionnaireItemsSectionViewModel section)
            {
                // An item reaching this point is already a section view model, so the footer test
                // must come before the sequence and style tests to take precedence.
                if (item is QuestionnaireItemsSectionFooterViewModel)
                    return SectionSequenceFooter;

                if (!string.IsNullOrEmpty(section.SequenceKey))
                    return SectionSequence;

                // Style is compared exactly: "gdpr" picks SectionGDPR and "chromeless" picks
                // SectionChromeless, while any other value, such as "GDPR", falls back to Section.
                if (!string.IsNullOrEmpty(section.Style))
                {
                    switch (section.Style)
                    {
                        case STYLE_GDPR:
                            return SectionGDPR;
                        case STYLE_CHROMELESS:
                            return SectionChromeless;
                        default:
                            return Section;
                    }
                }

                return Section;
            }

            return Unknown;
        }
    }
}
