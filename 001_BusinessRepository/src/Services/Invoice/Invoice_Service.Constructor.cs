using BusinessRepository.IServices.IData;
using BusinessRepository.IServices.IInvoice;
using BusinessRepository.IServices.IRepair;

namespace BusinessRepository.Services.Invoice
{
    public partial class Invoice_Service : IInvoice_Service
    {
        private readonly TruckDbContext _truckContext;
        private readonly IChildDbContextFactory _childDbContextFactory;
        private readonly IRepairComponent_Service _repairComponent_Service;

        public Invoice_Service(TruckDbContext truckContext, IChildDbContextFactory childDbContextFactory, IRepairComponent_Service repairComponent_Service)
        {
            _truckContext = truckContext;
            _childDbContextFactory = childDbContextFactory;
            _repairComponent_Service = repairComponent_Service;
        }
    }
}
