// Stand-in for the plan transactions of NextWay.BLTemplate.Entities.App.BusinessTransactions: each
// computes its output from its input and the plans held in memory.
namespace NextWay.BLTemplate.Entities.App.BusinessTransactions
{
    using System;
    using Fenlalio.CommonLibrary.BusinessTransactions;
    using NextWay.Entities.Marketplace.App;

    /// <summary>
    /// What the two transactions share: an input set before Execute and the output it leaves.
    /// </summary>
    public abstract class BusinessTransaction<TInput, TOutput> : IDisposable
    {
        public TInput Input { get; set; }

        public TOutput Output { get; protected set; }

        public void Dispose()
        {
        }
    }

    public class SerializeAnnualPurchasingPlanAcqsAndNeedsBusinessTransactionInput
    {
        public AnnualPurchasingPlan CurrentAnnualPurchasingPlan { get; set; }
    }

    public class SerializeAnnualPurchasingPlanAcqsAndNeedsBusinessTransactionOutput
    {
        public bool Success { get; set; }

        public string AcquisitionsFileId { get; set; }

        public string RelatedAcquisitionsFileId { get; set; }

        public string NeedsFileId { get; set; }
    }

    public class SerializeAnnualPurchasingPlanAcqsAndNeedsBusinessTransaction : BusinessTransaction<SerializeAnnualPurchasingPlanAcqsAndNeedsBusinessTransactionInput, SerializeAnnualPurchasingPlanAcqsAndNeedsBusinessTransactionOutput>
    {
        public SerializeAnnualPurchasingPlanAcqsAndNeedsBusinessTransaction(ApplicationInfo applicationInfo, SessionInfo sessionInfo, ProcessInfo processInfo)
        {
        }

        /// <summary>
        /// Succeeds only for a held plan, and then names its three files after its id.
        /// </summary>
        public void Execute()
        {
            var id = this.Input.CurrentAnnualPurchasingPlan.Id;
            this.Output = new SerializeAnnualPurchasingPlanAcqsAndNeedsBusinessTransactionOutput();
            if (AnnualPurchasingPlan.Repository.GetById(id) != null)
            {
                this.Output.Success = true;
                this.Output.AcquisitionsFileId = "acquisitions-" + id;
                this.Output.RelatedAcquisitionsFileId = "related-acquisitions-" + id;
                this.Output.NeedsFileId = "needs-" + id;
            }
        }
    }

    public class PublishAnnualPurchasingPlanBusinessTransactionInput
    {
        public long AnnualPurchasingPlanId { get; set; }

        public string CategorizationMainIdentifier { get; set; }

        public string AcquisitionsFileId { get; set; }

        public string RelatedAcquisitionsFileId { get; set; }

        public string NeedsFileId { get; set; }
    }

    public class PublishAnnualPurchasingPlanBusinessTransactionOutput
    {
        public AnnualPurchasingPlan SavedAnnualPurchasingPlan { get; set; }

        public bool Success { get; set; }
    }

    public class PublishAnnualPurchasingPlanBusinessTransaction : BusinessTransaction<PublishAnnualPurchasingPlanBusinessTransactionInput, PublishAnnualPurchasingPlanBusinessTransactionOutput>
    {
        public PublishAnnualPurchasingPlanBusinessTransaction(ApplicationInfo applicationInfo, SessionInfo sessionInfo, ProcessInfo processInfo)
        {
        }

        /// <summary>
        /// Carries the held plan of that id (null when none) and succeeds only when it is held and
        /// the categorization identifier is not empty.
        /// </summary>
        public void Execute()
        {
            var plan = AnnualPurchasingPlan.Repository.GetById(this.Input.AnnualPurchasingPlanId);
            this.Output = new PublishAnnualPurchasingPlanBusinessTransactionOutput
            {
                SavedAnnualPurchasingPlan = plan,
                Success = plan != null && !string.IsNullOrEmpty(this.Input.CategorizationMainIdentifier)
            };
        }
    }
}
