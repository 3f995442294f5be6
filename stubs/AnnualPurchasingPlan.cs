// Stand-in for the plan entity of NextWay.Entities.Marketplace.App, held in memory by id.
namespace NextWay.Entities.Marketplace.App
{
    using System.Collections.Generic;

    public class AnnualPurchasingPlan
    {
        public long Id { get; set; }

        public static class Repository
        {
            private static readonly Dictionary<long, AnnualPurchasingPlan> Plans = new Dictionary<long, AnnualPurchasingPlan>();

            public static AnnualPurchasingPlan GetById(long id)
            {
                return Plans.TryGetValue(id, out var plan) ? plan : null;
            }

            public static void Save(AnnualPurchasingPlan plan)
            {
                Plans[plan.Id] = plan;
            }
        }
    }
}
