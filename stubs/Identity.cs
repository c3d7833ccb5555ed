// Stand-in for ABP's Volo.Abp.Identity user, which no registry here serves: the record that the
// AppUser navigations read.
using System;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Volo.Abp.Identity
{
    public class IdentityUser : FullAuditedAggregateRoot<Guid>, IMultiTenant
    {
        public virtual Guid? TenantId { get; set; }
        public virtual string UserName { get; set; }
        public virtual string Email { get; set; }

        protected IdentityUser()
        {
        }

        public IdentityUser(Guid id, string userName, string email, Guid? tenantId = null) : base(id)
        {
            UserName = userName;
            Email = email;
            TenantId = tenantId;
        }
    }
}
