/*
 * Describes one transaction as the list and detail screens show it. It holds scalar fields,
 * formatted amount strings derived from them, and detail sections. Each section is either a single
 * value or a list of title/value rows with an optional summary row. The list view model builds
 * these instances, and the copy constructor clones them.
 */
using System;
using System.Collections.Generic;

namespace ZenbeNex.TelreRio.ViewModels
{
	public class TransactionViewModel : BaseViewModel
	{
		#region Initialization

		public TransactionViewModel() : base()
		{
		}

		/// <summary>
		/// Copies every field. The Sections list is new but holds the same section objects, and a
		/// null Sections on the source makes the List constructor throw.
		/// </summary>
		public TransactionViewModel(TransactionViewModel sourceModel) : this()
		{
			this.Id = sourceModel.Id;
			this.Created = sourceModel.Created;
			this.PartnerId = sourceModel.PartnerId;
			this.PartnerName = sourceModel.PartnerName;
			this.Amount = sourceModel.Amount;
			this.Currency = sourceModel.Currency;
			this.Reward = sourceModel.Reward;
			this.IsRedeem = sourceModel.IsRedeem;
			this.ArchiveDocumentId = sourceModel.ArchiveDocumentId;

			this.Sections = new List<TransactionDetailSection>(sourceModel.Sections);
		}

		#endregion Initialization

		#region Properties

		public long Id { get; set; }

		public DateTime? Created { get; set; }

		public int? PartnerId { get; set; }

		public string PartnerName { get; set; }

		public decimal Amount { get; set; }

		public string Currency { get; set; }

		public decimal Reward { get; set; }

		public bool IsRedeem { get; set; }

		public string ArchiveDocumentId { get; set; }

		public List<TransactionDetailSection> Sections { get; set; }

		#endregion Properties

		#region Helper properties

		/// <summary>
		/// Null when Amount is zero or negative; otherwise it is two decimals in the current
		/// culture plus the currency, e.g. 12.5 with EUR gives 12.50 EUR.
		/// </summary>
		public string AmountFormatted => Amount > 0 ? string.Format("{0:N2} {1}", Amount, Currency) : null;

		public string RewardFormatted => string.Format("{0:N2} {1}", Reward, Currency);

		/// <summary>
		/// Unlike AmountFormatted, RewardFormatted is produced for any Reward, including zero; this
		/// flag tells a positive one apart.
		/// </summary>
		public bool RewardIsPositive => Reward > 0;

		#endregion Helper properties
	}

	public class TransactionDetailSection
	{
		public string Glyph { get; set; }

		public string Title { get; set; }

		public string Value { get; set; }

		public List<TransactionDetailSectionValue> Values { get; set; }

		public TransactionDetailSectionValue ValuesSummary { get; set; }
	}

	public class TransactionDetailSectionValue
	{
		public string Title { get; set; }

		public string Value { get; set; }

		public bool Highlighted { get; set; }
	}
}
