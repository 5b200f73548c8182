/*
 * Records paid subscriptions of several kinds and reads them back: course subscriptions, owner
 * registrations, marketplace subscriptions, company registrations and fleet-driver marketplace
 * subscriptions. Each create method derives a reference id from the newest row of its table,
 * charges the card token through TestPayment, then adds the row to the main TruckDbContext and
 * saves. TestPayment reads a Stripe key from the main database, creates a Stripe customer and then
 * charges that customer. Some paths find a tenant database by appending ".mom" to the domain name
 * and reading its connection string from the company table; they open a child context only to read
 * the user. The read methods join subscriptions with course-admin data and quiz badge counts, and
 * one of them filters, sorts and pages the results.
 */
using BusinessRepository.IServices.ISubscribers;
using DataLayer.Models.Master.Plans;
using DataLayer.Models.Master.Subscription_table;
using DataLayer.Models.Request.Subscriber;
using Microsoft.EntityFrameworkCore;
using Stripe;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
namespace BusinessRepository.Services.Subscribers
{
    /// <summary>
    /// Implements ISubscribers_Service over one main context that every method uses for its writes;
    /// the injected Stripe customer and charge services serve TestPayment, while
    /// CreatePaymentIntentAsync builds its own Stripe services.
    /// </summary>
    public class Subscriber_Service : ISubscribers_Service
    {
        /// <summary>
        /// Main database holding the subscription tables, the company lookup table, course data,
        /// quiz submissions and the payment key row.
        /// </summary>
        private readonly TruckDbContext _truckDbContext;
        /// <summary>
        /// Builds a tenant context from a connection string; callers wrap it in using so it is
        /// disposed on every exit, including early returns and exceptions.
        /// </summary>
        private readonly BusinessRepository.IServices.IData.IChildDbContextFactory _childDbContextFactory;
        private readonly BusinessRepository.IServices.IEmailNotification.IEmail_Notification _emailNotification;
        /// <summary>
        /// Put directly in front of stored relative image paths in GetSubscriptionsByUser with no
        /// separator added, so a stored path must carry its own leading slash.
        /// </summary>
        const string baseUrl = "https://backend.example";
        private readonly TokenService _tokenService;
        /// <summary>
        /// Used only by TestPayment to create the Stripe customer that the charge is billed to.
        /// </summary>
        private readonly CustomerService _customerService;
        /// <summary>
        /// Used only by TestPayment to charge the customer created just before.
        /// </summary>
        private readonly ChargeService _chargeService;

        public Subscriber_Service(
            TruckDbContext truckDbContext,
            BusinessRepository.IServices.IEmailNotification.IEmail_Notification emailNotification,
            BusinessRepository.IServices.IData.IChildDbContextFactory childDbContextFactory,
    TokenService tokenService,
    CustomerService customerService,
    ChargeService chargeService)
        {
            _truckDbContext = truckDbContext;
            _emailNotification = emailNotification;
            _childDbContextFactory = childDbContextFactory;
            _tokenService = tokenService;
            _customerService = customerService;
            _chargeService = chargeService;
        }

        /// <summary>
        /// Chooses where to read the user from: a non-empty domainname reads the tenant database,
        /// while a null or empty one reads the main LannobexUser_Creations table. Both branches
        /// then charge the card and store the same Subscription_System shape in the main database.
        /// domain_name is set to the passed value, so it is null or empty in the second branch.
        /// </summary>
        public async Task<Subscription_System> CreateSubscriptionUser(PaymentCompleteRequest subscription_Create, string domainname)
        {
            if (!string.IsNullOrEmpty(domainname))
            {
                // The company table keeps the suffixed form, but the subscription stores the bare
                // name: "demo" is looked up as "demo.mom" and saved as "demo".
                string companyName = domainname + ".mom";

                var company = await _truckDbContext.company
                               .Where(c => c.domain_name == companyName)
                               .Select(c => new { c.connection_string })
                               .FirstOrDefaultAsync();
                // An unknown domain throws instead of falling through to the main-database branch
                // below.
                if (company == null)
                {
                    throw new KeyNotFoundException("Company not found");
                }
                // The child context is only read; leaving the using block, including through the
                // return inside it, disposes it.
                using (var childDbContext = _childDbContextFactory.CreateDbContext(company.connection_string))


                    {
                    // Takes the first tenant user whose user_id matches; that user's names, email
                    // and refid fill the subscription row.
                    var currentUser = await childDbContext.user_creations
                .Where(u => u.user_id == subscription_Create.userId)
                .FirstOrDefaultAsync();

                    // The reference number comes from the highest id in the main table even in the
                    // tenant branch. If the newest id is 41 the new row gets "SUB-42"; an empty
                    // table gives "SUB-1".
                    var lastSubscription = await _truckDbContext.Subscription_Systems.OrderByDescending(t => t.id).FirstOrDefaultAsync();
                    string newSubscriptionRefId = lastSubscription == null ? "SUB-1" : $"SUB-{lastSubscription.id + 1}";





                    // The Stripe customer gets the email from the request but the first name from
                    // the stored user, while the saved row takes the stored user's email.
                    CreateCustomerResource customerResource = new CreateCustomerResource
                {
                    Email = subscription_Create.email,
                    Name = currentUser.firstname,
                };
                // Converts fees to cents for the charge. Fees of 19.99 become 1999; the cast drops
                // any fraction, so 19.999 also becomes 1999. A StripeException from TestPayment
                // propagates out, and no row is written.
                ChargeResource payment = await TestPayment(subscription_Create.token, customerResource, (long)(subscription_Create.fees * 100), CancellationToken.None);
                if (payment == null)

                {
                    return null;
                }
                // The row is marked subscribed and Approved as soon as the charge call returns.
                Subscription_System createSubscription = new Subscription_System()
                {
                    ref_id = newSubscriptionRefId,
                    user_refid = currentUser.user_refid,
                    user_email = currentUser.email,
                    user_firstname = currentUser.firstname,
                    user_id = currentUser.user_id,
                    user_lastname = currentUser.lastname,
                    fees = subscription_Create.fees,
                    course_admin_id = subscription_Create.course_admin_id,
                    domain_name = domainname,
                    created_at = DateTime.UtcNow,
                    course_subscribed = true,
                    status = DataLayer.Models.Enums.Status.Approved,
                };

                // Only the main context is saved here; nothing is written to the tenant database.
                _truckDbContext.Subscription_Systems.Add(createSubscription);
                await _truckDbContext.SaveChangesAsync();
                    return createSubscription;


                }
            }
            // Main-database branch, reached when domainname is null or empty. The user comes from
            // the main user table instead of a tenant.
            var currentUsermain = await _truckDbContext.LannobexUser_Creations
                 .Where(u => u.user_id == subscription_Create.userId)
                 .FirstOrDefaultAsync();
            // Same numbering rule as the tenant branch: highest existing id plus one, or "SUB-1"
            // for an empty table.
            var lastSubscriptionss = await _truckDbContext.Subscription_Systems.OrderByDescending(t => t.id).FirstOrDefaultAsync();
            string newSubscriptionRefIds = lastSubscriptionss == null ? "SUB-1" : $"SUB-{lastSubscriptionss.id + 1}";





            CreateCustomerResource customerResources = new CreateCustomerResource
            {
                Email = subscription_Create.email,
                Name = currentUsermain.firstname,
            };
            // Same conversion to cents and same charge flow as the tenant branch.
            ChargeResource payments = await TestPayment(subscription_Create.token, customerResources, (long)(subscription_Create.fees * 100), CancellationToken.None);
            if (payments == null)

            {
                return null;
            }
            // Same fields as the tenant branch, taken from the main-database user.
            var createSubscriptions = new Subscription_System()
            {
                ref_id = newSubscriptionRefIds,
                user_refid = currentUsermain.user_refid,
                user_email = currentUsermain.email,
                user_firstname = currentUsermain.firstname,
                user_id = currentUsermain.user_id,
                user_lastname = currentUsermain.lastname,
                fees = subscription_Create.fees,
                course_admin_id = subscription_Create.course_admin_id,
                domain_name = domainname,
                created_at = DateTime.UtcNow,
                course_subscribed = true,
                status = DataLayer.Models.Enums.Status.Approved,
            };

            _truckDbContext.Subscription_Systems.Add(createSubscriptions);
            await _truckDbContext.SaveChangesAsync();

            return createSubscriptions;



        }



        /// <summary>
        /// Reads the first payment_Keylives row and sets the process-wide
        /// StripeConfiguration.ApiKey from it, so later Stripe calls in the process see this key
        /// until something sets it again. It creates a customer with the token as its source, then
        /// charges that customer amount in USD. amount is passed through unchanged, so callers give
        /// it in cents. The charge fields are copied into a ChargeResource.
        /// </summary>
        public async Task<ChargeResource> TestPayment(string paymentToken, CreateCustomerResource resource, long amount, CancellationToken cancellationToken)
        {
            // Takes whichever key row the database returns first, since the query has no ordering.
            var paymentKey = await _truckDbContext.payment_Keylives.FirstOrDefaultAsync();
            StripeConfiguration.ApiKey = paymentKey.stripe_keylive;
            var customerOptions = new CustomerCreateOptions
            {
                Email = resource.Email,
                Name = resource.Name,
                Source = paymentToken
            };

            // Attaching the token as the customer's source lets the charge below bill the customer
            // id without passing the token again.
            var customer = await _customerService.CreateAsync(customerOptions, null, cancellationToken);

            // Only the id and email of this object are used afterwards: the id is the charge's
            // customer and the email is its receipt address.
            var cust= new CustomerResource
            {
                CustomerId = customer.Id,
                Email = customer.Email,
                Name = customer.Name,
            };

            // The currency is fixed to USD and the description is a fixed text, whatever the
            // caller's subscription type.
            var chargeOptions = new ChargeCreateOptions()
            {
                Currency = "USD",
                Amount = amount,
                ReceiptEmail = cust.Email,
                Customer = cust.CustomerId,
                Description = "Example Company"
            };

            var charge = await _chargeService.CreateAsync(chargeOptions, null, cancellationToken);

            // Copies the Stripe charge fields the callers can use; no database write happens in
            // this method.
            var chargeResult = new ChargeResource
            {
                ChargeId = charge.Id,
                Currency = charge.Currency,
                Amount = charge.Amount,
                CustomerId = charge.CustomerId,
                ReceiptEmail = charge.ReceiptEmail,
                Description = charge.Description

            };
            return chargeResult;
        }
        /// <summary>
        /// Returns the user's active course subscriptions for one domain, newest first, each with
        /// its course admin's details, and stamps every item with the same badge totals. domainName
        /// is compared against the bare name stored on subscriptions.
        /// </summary>
        public async Task<List<SubscriptionWithAdminDetails>> GetSubscriptionsByUser(int user_id, string domainName)
        {
            string companyName = domainName + ".mom";

            // Get the child database connection string
            var company = await _truckDbContext.company
                               .Where(c => c.domain_name == companyName)
                               .Select(c => new { c.connection_string })
                               .FirstOrDefaultAsync();


            // The plain Join drops subscriptions whose course_admin_id has no matching admin.
            // GroupJoin plus SelectMany with DefaultIfEmpty is a left join on course type, so
            // CourTypename is null when the type is missing. CourseCount counts the admin's
            // courses with status 1 that are not deleted, and ProductCount counts Active products
            // that are not deleted.
            var subscriptionsWithUserDetails = await _truckDbContext.Subscription_Systems
                .Where(subscription => (subscription.user_id == user_id && subscription.domain_name == domainName) && subscription.course_subscribed==true)
                .OrderByDescending(t => t.id)
                .Join(_truckDbContext.courseadmin,
                      subscription => subscription.course_admin_id,
                      courseAdmin => courseAdmin.courseadmin_id,
                      (subscription, courseAdmin) => new { subscription, courseAdmin })
                .GroupJoin(_truckDbContext.Course_Types,
                      ca => ca.courseAdmin.cour_type,
                      courseType => courseType.cour_typeid,
                      (ca, courseTypes) => new { ca.subscription, ca.courseAdmin, courseTypes })
                .SelectMany(x => x.courseTypes.DefaultIfEmpty(),
                      (x, courseType) => new SubscriptionWithAdminDetails
                      {
                          Subscription = x.subscription,
                          CourseAdminDetails = new DataLayer.Models.Response.Course_Admin.CourseAdminDetailsDto
                          {
                              CourseadminId = x.courseAdmin.courseadmin_id,
                              CourseadminRefId = x.courseAdmin.courseadmin_refid,
                              CourCompanyName = x.courseAdmin.cour_companyname,
                              ContactPersonName = x.courseAdmin.contact_personname,
                              ContactPersonEmail = x.courseAdmin.contact_personemail,
                              ContactPersonPhone = x.courseAdmin.contact_personphone,
                              CompanyLogo = string.IsNullOrEmpty(x.courseAdmin.company_logo) ? null : string.Format("{0}{1}", baseUrl, x.courseAdmin.company_logo),
                              Address = x.courseAdmin.address,
                              ProfileImage = string.IsNullOrEmpty(x.courseAdmin.profile_Image) ? null : string.Format("{0}{1}", baseUrl, x.courseAdmin.profile_Image),
                              ProfileSignature = string.IsNullOrEmpty(x.courseAdmin.profile_signature) ? null : string.Format("{0}{1}", baseUrl, x.courseAdmin.profile_signature),
                              SubscriptionFee = x.courseAdmin.subscription_fee,
                              CourseFee = x.courseAdmin.course_fee,
                              CourseDescription = x.courseAdmin.course_description,
                              CourTypename = courseType.type_name,
                               CourseCount = _truckDbContext.Course_Creations
    .Count(course => course.courseadmin_id == x.courseAdmin.courseadmin_id && course.status == 1 && course.Is_deleted == false),
                               ProductCount = _truckDbContext.Product_Creations
    .Count(p => p.courseadmin_id == x.courseAdmin.courseadmin_id && p.status == DataLayer.Models.Enums.Status.Active && p.Is_deleted == false),
                          }


                      })
     .Distinct() // Ensure unique subscriptions
                .ToListAsync();


            // Counts badges across all of the user's quiz submissions, not limited to the domain
            // or to any course admin, so every item below receives identical totals.
            var badgeCountsRaw = await _truckDbContext.Quiz_Submissions
         .Where(qs => qs.user_id == user_id)
         .GroupBy(qs => qs.Badge)
         .Select(group => new
         {
             Badge = group.Key,
             Count = group.Count()
         })
         .ToListAsync();
            // The default string comparer makes the lookups below case-sensitive, so a stored
            // "expert" is not counted as "Expert"; a badge name that is absent gives 0.
            var badgeCounts = badgeCountsRaw.ToDictionary(b => b.Badge, b => b.Count);
            // Initialize badge count properties with the retrieved values
            int expertBadgeCount = badgeCounts.ContainsKey("Expert") ? badgeCounts["Expert"] : 0;
            int intermediateBadgeCount = badgeCounts.ContainsKey("Intermediate") ? badgeCounts["Intermediate"] : 0;
            int beginnerBadgeCount = badgeCounts.ContainsKey("Beginner") ? badgeCounts["Beginner"] : 0;
            int failBadgeCount = badgeCounts.ContainsKey("Fail") ? badgeCounts["Fail"] : 0;

            // Assign badge counts to each user-subscription item
            foreach (var item in subscriptionsWithUserDetails)
            {
                // With no matching subscriptions the loop does nothing and the method returns an
                // empty list.
                item.ExpertBadgeCount = expertBadgeCount;
                item.IntermediateBadgeCount = intermediateBadgeCount;
                item.BeginnerBadgeCount = beginnerBadgeCount;
                item.FailBadgeCount = failBadgeCount;
            }

            return subscriptionsWithUserDetails;
        }


        /// <summary>
        /// Hard-deletes by primary key. It returns false when no row has that id and true after the
        /// save succeeds.
        /// </summary>
        public async Task<bool> DeleteSubscriber(int id)
        {

            var getsubscription = await _truckDbContext.Subscription_Systems.FindAsync(id);
            if (getsubscription == null)
            {
                return false;
            }

            _truckDbContext.Subscription_Systems.Remove(getsubscription);
            await _truckDbContext.SaveChangesAsync();
            return true;
        }
        /// <summary>
        /// Inner-joins main-database users with their subscriptions for one course admin, then
        /// applies an optional search, a sort, a count and a page. A user with several
        /// subscriptions to that admin appears once per subscription. The count is taken after
        /// filtering and before paging, so it is the total number of matches.
        /// </summary>
        public async Task<(List<LannobexUserWithSubscription>, int totalCount)> GetUsersWithSubscriptionAsync(UserQueryParameters queryParameters)
        {
            var query = _truckDbContext.LannobexUser_Creations
                .Join(_truckDbContext.Subscription_Systems,
                      user => user.user_id,
                      subscription => subscription.user_id,
                      (user, subscription) => new { user, subscription })
                .Where(joined => joined.subscription.course_admin_id == queryParameters.CourseAdminId)

                .Select(joined => new LannobexUserWithSubscription
                {
                    sub_Id = joined.subscription.id,
                    sub_refid = joined.subscription.ref_id,
                    UserId = joined.user.user_id,
                    FirstName = joined.user.firstname,
                    LastName = joined.user.lastname,
                    Email = joined.user.email,
                    SubscriptionRefId = joined.subscription.ref_id,
                    Fees = joined.subscription.fees,
                    Profile_image = joined.user.profile_Image,
                    Createddate= joined.subscription.created_at,
                     Phone = joined.user.phone,
                     status = joined.subscription.status,

                });

            // Apply filtering
            if (!string.IsNullOrWhiteSpace(queryParameters.SearchTerm))
            {
                // The term is trimmed and lowercased, and each field is lowercased before
                // Contains, so "SUB-4 " matches "sub-41" and "SUB-4". sub_refid and
                // SubscriptionRefId both come from ref_id.
                var searchTerm = queryParameters.SearchTerm.Trim().ToLower();
                query = query.Where(user =>
                    (user.sub_refid != null && user.sub_refid.ToLower().Contains(searchTerm)) ||
    (user.FirstName != null && user.FirstName.ToLower().Contains(searchTerm)) ||
    (user.LastName != null && user.LastName.ToLower().Contains(searchTerm)) ||
    (user.Email != null && user.Email.ToLower().Contains(searchTerm)) ||
    (user.Phone != null && user.Phone.ToLower().Contains(searchTerm)) ||
    (user.SubscriptionRefId != null && user.SubscriptionRefId.ToLower().Contains(searchTerm))
                );




            }

            // Apply sorting
            if (!string.IsNullOrWhiteSpace(queryParameters.SortBy))
            {
                // The sort key is lowercased, so "FirstName" and "firstname" both work. An
                // unrecognised key falls back to UserId descending, while a blank key uses sub_Id
                // descending below. SortDescending only matters for the recognised keys.
                var sortBy = queryParameters.SortBy.ToLower();
                query = sortBy switch
                {
                    "sub_refid"=> queryParameters.SortDescending ? query.OrderByDescending(u => u.sub_refid) : query.OrderBy(u => u.sub_refid),
                    "firstname" => queryParameters.SortDescending ? query.OrderByDescending(u => u.FirstName) : query.OrderBy(u => u.FirstName),
                    "lastname" => queryParameters.SortDescending ? query.OrderByDescending(u => u.LastName) : query.OrderBy(u => u.LastName),
                    "email" => queryParameters.SortDescending ? query.OrderByDescending(u => u.Email) : query.OrderBy(u => u.Email),
                    "createddate" => queryParameters.SortDescending ? query.OrderByDescending(u => u.Createddate) : query.OrderBy(u => u.Createddate),
                     "phone" => queryParameters.SortDescending ? query.OrderByDescending(u => u.Phone) : query.OrderBy(u => u.Phone),
                  
             
                    _ => query.OrderByDescending(u => u.UserId) // Default sorting
                };
            }
            else
            {
                // Without a sort key the newest subscription rows come first.
                query = query.OrderByDescending(u => u.sub_Id); // Default sorting if none specified
            }

            // Get total count for pagination
            var totalCount = await query.CountAsync();
            // A PageSize of -1 returns every match. Otherwise pages count from 1: PageNumber 3
            // with PageSize 10 skips 20 rows and takes 10.
            if (queryParameters.PageSize != -1)
            {
                query = query.Skip((queryParameters.PageNumber - 1) * queryParameters.PageSize)
                                .Take(queryParameters.PageSize);
            }
            // Runs the filtered, sorted and paged query; totalCount was taken before Skip and
            // Take.
            var result = await query.ToListAsync();
            return (result, totalCount);
        }

        /// <summary>
        /// Registers an owner subscription straight from the request fields, with no user lookup.
        /// Reference ids use the "OWN-" prefix and the OwnRegistration_Subscriptions table, so they
        /// count separately from the "SUB-" ids.
        /// </summary>
        public async Task<OwnRegistration_Subscription> CreateSubscriptionowner(Subscription_Request subscription_Create, string domainname)
        {
            
                // Highest existing id plus one: newest id 7 gives "OWN-8"; an empty table gives
                // "OWN-1".
                var lastSubscription = await _truckDbContext.OwnRegistration_Subscriptions.OrderByDescending(t => t.id).FirstOrDefaultAsync();
            string newSubscriptionRefId = lastSubscription == null ? "OWN-1" : $"OWN-{lastSubscription.id + 1}";


            CreateCustomerResource customerResource = new CreateCustomerResource
            {
                Email = subscription_Create.user_email,
                Name = subscription_Create.user_firstname,
            };
            // Fees go to Stripe in cents: 49.5 becomes 4950.
            ChargeResource payment = await TestPayment(subscription_Create.token, customerResource, (long)(subscription_Create.fees * 100), CancellationToken.None);
            if (payment == null)

            {
                return null;
            }
            // marketplace_subscribed is true only when sub_planid equals 2; course_subscribed is
            // set true for every plan.
            OwnRegistration_Subscription createSubscription = new OwnRegistration_Subscription()
                {
                    ref_id = newSubscriptionRefId,
                    user_email = subscription_Create.user_email,
                    user_firstname = subscription_Create.user_firstname,
                    fees = subscription_Create.fees,
                    sub_planid=subscription_Create.sub_planid,
                    sub_plantype=subscription_Create.sub_plantype,
                    company_name = subscription_Create.company_name,
                    domain_name = domainname,
                    created_at = DateTime.UtcNow,
                    course_subscribed = true,
                    marketplace_subscribed = subscription_Create.sub_planid == 2,
                    user_phone=subscription_Create.user_phone

                };

                _truckDbContext.OwnRegistration_Subscriptions.Add(createSubscription);
                await _truckDbContext.SaveChangesAsync();
            return createSubscription;
            
          

        }
        /// <summary>
        /// Creates and confirms a PaymentIntent in one call, then reads the card of the payment
        /// method it used. It returns the client secret when the intent needs further customer
        /// action, and a fixed message otherwise. amount goes to Stripe as given, so callers pass
        /// the smallest currency unit. Convert.ToInt64 rounds a decimal to the nearest whole
        /// number, with halves going to the even neighbour: 1999.5 becomes 2000.
        /// </summary>
        public async Task<string> CreatePaymentIntentAsync(string paymentMethodToken, decimal amount, string currency = "usd")
        {
            try
            {
                // Overwrites the process-wide Stripe key, which TestPayment also sets, so
                // whichever of the two ran last decides the key for later calls.
                StripeConfiguration.ApiKey = "YOUR_STRIPE_API_KEY";

                // Create a PaymentIntent with confirmation method set to 'manual'
                var paymentIntentCreateOptions = new PaymentIntentCreateOptions
                {
                    Amount = Convert.ToInt64(amount),
                    Currency = currency,
                    PaymentMethod = paymentMethodToken,
                    ConfirmationMethod = "manual",
                    Confirm = true,
                };

                // Built here with Stripe's default client instead of being injected like the
                // customer and charge services.
                var paymentIntentService = new PaymentIntentService();
                var paymentIntent = await paymentIntentService.CreateAsync(paymentIntentCreateOptions);

                // Retrieve the payment method details
                var paymentMethodService = new PaymentMethodService();
                // Looks up the card details through the payment method id recorded on the intent.
                var paymentMethod = await paymentMethodService.GetAsync(paymentIntent.PaymentMethodId);
                var card = paymentMethod.Card;

                string cardDetails = $"Card Brand: {card.Brand}, Last4: {card.Last4}, Exp: {card.ExpMonth}/{card.ExpYear}";

                // Handle the result based on the payment intent status
                if (paymentIntent.Status == "requires_action" || paymentIntent.Status == "requires_source_action")
                {
                    // Return client secret if further action is required (e.g., authentication)
                    return paymentIntent.ClientSecret;
                }
                else if (paymentIntent.Status == "succeeded")
                {
                    // The caller tells a client secret apart from a result only by comparing with
                    // these fixed strings.
                    return "Payment successful";
                }
                else
                {
                    // Any status other than the action-required statuses and succeeded, such as a
                    // cancelled intent, ends here.
                    return "Payment failed";
                }
            }
            catch (StripeException ex)
            {
                // Stripe errors are returned as text prefixed with "Error: " instead of being
                // thrown, so callers must inspect the string.
                return "Error: " + ex.Message;  // Return error message for debugging
            }
        }

        /// <summary>
        /// Records a marketplace subscription for a main-database user, then copies the new plan id
        /// into that user's owner-driver plan and owner registration rows if they exist. The three
        /// SaveChangesAsync calls are separate, so a later failure leaves the earlier saves in
        /// place.
        /// </summary>
        public async Task<Marketplace_Subscription> CreateSubscriptionmarket(Subscription_Requestmarket subscription_Create, string domainname)
        {
           
                // "MAR-" ids come from the Marketplace_Subscriptions table: newest id 12 gives
                // "MAR-13", and an empty table gives "MAR-1".
                var lastSubscription = await _truckDbContext.Marketplace_Subscriptions.OrderByDescending(t => t.id).FirstOrDefaultAsync();
            string newSubscriptionRefId = lastSubscription == null ? "MAR-1" : $"MAR-{lastSubscription.id + 1}";
            var currentUser = await _truckDbContext.LannobexUser_Creations.Where(u => u.user_id == subscription_Create.user_id).FirstOrDefaultAsync();

            // Stripe gets the request's email, but the saved row uses the stored user's email and
            // company name.
            CreateCustomerResource customerResource = new CreateCustomerResource
            {
                Email = subscription_Create.user_email,
                Name = currentUser.firstname,
            };
            ChargeResource payment = await TestPayment(subscription_Create.token, customerResource, (long)(subscription_Create.fees * 100), CancellationToken.None);
            if (payment == null)

            {
                return null;
            }
            Marketplace_Subscription createSubscription = new Marketplace_Subscription()
                {
                    ref_id = newSubscriptionRefId,
                    user_email = currentUser.email,
                    user_firstname = currentUser.firstname,
                    fees = subscription_Create.fees,
                    user_id=subscription_Create.user_id,
                    company_name = currentUser.company_name,
                    domain_name = domainname,
                    created_at = DateTime.UtcNow,
                    market_subscribed=true,
                   sub_planid=subscription_Create.sub_planid
                };

                _truckDbContext.Marketplace_Subscriptions.Add(createSubscription);
                await _truckDbContext.SaveChangesAsync();

            // Matches the owner-driver plan by opdriver_id equal to the user id; only the first
            // matching row is updated.
            var existingownplan = await _truckDbContext.OwnerDriver_SubscriptionPlans.FirstOrDefaultAsync(uc => uc.opdriver_id == subscription_Create.user_id);
            if (existingownplan != null)
            {
                existingownplan.subplan_id = subscription_Create.sub_planid;
                await _truckDbContext.SaveChangesAsync();
            }
            // Finds the owner registration by the stored user's email, not by id, and marks it as
            // marketplace-subscribed with the new plan.
            var existingsubplan = await _truckDbContext.OwnRegistration_Subscriptions.FirstOrDefaultAsync(uc => uc.user_email==currentUser.email);
            if (existingsubplan != null)
            {
                existingsubplan.sub_planid = subscription_Create.sub_planid;
                existingsubplan.marketplace_subscribed = true;
                await _truckDbContext.SaveChangesAsync();
            }
            return createSubscription;
            
            
        }
        /// <summary>
        /// Records a company registration subscription from request fields only; domain_name comes
        /// from the request because this method takes no domain parameter.
        /// </summary>
        public async Task<CompanyRegistration_Subscription> CreateSubscriptioncompany(Subscription_Requestcompany subscription_Create)
        {
            
                // "COM-" numbering follows the CompanyRegistration_Subscription table's highest
                // id, or "COM-1" when it is empty.
                var lastSubscription = await _truckDbContext.CompanyRegistration_Subscription.OrderByDescending(t => t.id).FirstOrDefaultAsync();
            string newSubscriptionRefId = lastSubscription == null ? "COM-1" : $"COM-{lastSubscription.id + 1}";


            CreateCustomerResource customerResource = new CreateCustomerResource
            {
                Email = subscription_Create.user_email,
                Name = subscription_Create.user_firstname,
            };
            ChargeResource payment = await TestPayment(subscription_Create.token, customerResource, (long)(subscription_Create.fees * 100), CancellationToken.None);
            if (payment == null)

            {
                return null;
            }
            // Saves the price plan id and type exactly as sent, with company_subscribed set true.
            CompanyRegistration_Subscription createSubscription = new CompanyRegistration_Subscription()
                {
                    ref_id = newSubscriptionRefId,
                    user_email = subscription_Create.user_email,
                    user_firstname = subscription_Create.user_firstname,
                    fees = subscription_Create.fees,
                    company_name = subscription_Create.company_name,
                    domain_name = subscription_Create.domain_name,
                    created_at = DateTime.UtcNow,
                    company_subscribed = true,
                    price_planid = subscription_Create.price_planid,
                    price_plantype = subscription_Create.price_plantype,
                };

                _truckDbContext.CompanyRegistration_Subscription.Add(createSubscription);
                await _truckDbContext.SaveChangesAsync();
                return createSubscription;
            
           

        }
        /// <summary>
        /// Charges a fleet driver for a marketplace plan and stores its subscribed and expiry
        /// dates. plan_type is validated first, so an invalid type throws before any database read
        /// or Stripe call. The company name saved on the row comes from the company table, not from
        /// the request.
        /// </summary>
        public async Task<Fleetdriver_Marketsubscription> CreateSubscriptionmarketfleet(Subscription_Requestmarketfleet subscription_Create, string domainname)
        {

            var lastSubscription = await _truckDbContext.Fleetdriver_Marketsubscriptions.OrderByDescending(t => t.id).FirstOrDefaultAsync();
            string newSubscriptionRefId = lastSubscription == null ? "FMAR-1" : $"FMAR-{lastSubscription.id + 1}";
            // The same instant is used as subscribed_date and as the base for the expiry;
            // created_at takes a separate UtcNow reading.
            DateTime createdDate = DateTime.UtcNow;

            DateTime expiredDate;

            // Calculate expired date based on plan_type: 1 for monthly, 2 for yearly
            if (subscription_Create.plan_type == 1) // Monthly
            {
                // AddMonths clamps to the end of a shorter month: the 31st plus one month in a
                // 30-day month lands on the 30th.
                expiredDate = createdDate.AddMonths(1);
            }
            else if (subscription_Create.plan_type == 2) // Yearly
            {
                // AddYears moves a 29 February start to 28 February in a non-leap year.
                expiredDate = createdDate.AddYears(1);
            }
            else
            {
                throw new ArgumentException("Invalid plan type. Use 1 for monthly or 2 for yearly.");
            }


            // Same tenant lookup as CreateSubscriptionUser, also selecting company_name so it can
            // be stored on the row.
            string companyName = domainname + ".mom";

            // Get the child database connection string
            var company = await _truckDbContext.company
                               .Where(c => c.domain_name == companyName)
                               .Select(c => new { c.connection_string,c.company_name })
                               .FirstOrDefaultAsync();
            // An unknown domain throws after plan_type has been checked and before anything is
            // charged.
            if (company == null)
            {
                throw new KeyNotFoundException("Company not found");
            }
            using (var childDbContext = _childDbContextFactory.CreateDbContext(company.connection_string))
            {
                // The tenant user supplies only the first name for the Stripe customer; the email
                // comes from the request.
                var currentUser = await childDbContext.user_creations
                .Where(u => u.user_id == subscription_Create.user_id)
                .FirstOrDefaultAsync();


            CreateCustomerResource customerResource = new CreateCustomerResource
            {
                Email = subscription_Create.user_email,
                Name = currentUser.firstname,
            };
                // Fees are converted to cents as in the other create methods; a StripeException
                // leaves nothing saved.
                ChargeResource payment = await TestPayment(subscription_Create.token, customerResource, (long)(subscription_Create.fees * 100), CancellationToken.None);
                if (payment == null)

            {
                return null;
            }
                // plan_name is the same fixed text for monthly and yearly plans; only plan_type
                // and expired_date tell them apart.
                Fleetdriver_Marketsubscription createSubscription = new Fleetdriver_Marketsubscription()
                {
                    ref_id = newSubscriptionRefId,
                    fees = subscription_Create.fees,
                    user_id = subscription_Create.user_id,
                    company_name = company.company_name,
                    domain_name = domainname,
                    subscribed_date = createdDate,
                    expired_date = expiredDate,
                    created_at = DateTime.UtcNow,
                    market_subscribed = true,
                    plan_name = "Platinum Plan",
                    plan_type= subscription_Create.plan_type,
                };

                // Written to the main database while the tenant context is still open; the context
                // is disposed when the using block ends.
                _truckDbContext.Fleetdriver_Marketsubscriptions.Add(createSubscription);
            await _truckDbContext.SaveChangesAsync();
            return createSubscription;
        }
        }
        /// <summary>
        /// Lists the course of each active subscription the user holds with this course admin. The
        /// reference id and title come from correlated subqueries, so both are null when no course
        /// matches course_id. No match at all gives an empty list.
        /// </summary>
        public async Task<IEnumerable<CourseQuizDetailsDto>> GetFormattedCourseDetailsAsync(int courseAdminId, int userId)
        {
            var query = _truckDbContext.Subscription_Systems
      .Where(s => s.course_admin_id == courseAdminId && s.user_id == userId && s.course_subscribed == true)
      .Select(s => new CourseQuizDetailsDto
      {
          CourseId = s.course_id,
          AdminId = s.course_admin_id,
          CourseRefId = _truckDbContext.Course_Creations
              .Where(c => c.course_id == s.course_id)
              .Select(c => c.course_refid)
              .FirstOrDefault(),

          CourseTitle = _truckDbContext.Course_Creations
               .Where(c => c.course_id == s.course_id)
              .Select(c => c.course_title)
              .FirstOrDefault(),
      });

            var result = await query.ToListAsync();



            return result;
        }
        /// <summary>
        /// Returns the user's newest active subscription with this course admin together with badge
        /// counts, or null when there is none. Unlike GetSubscriptionsByUser, the badges here are
        /// limited to quizzes owned by this course admin.
        /// </summary>
        public async Task<SubscriptionWithBadgeCountDto> GetCourseAdminSubscriptionsAsync(int courseAdminId, int userId)
        {
            var subscription = await _truckDbContext.Subscription_Systems
                .Where(s => s.course_admin_id == courseAdminId && s.user_id == userId && s.course_subscribed == true)
                .OrderByDescending(t => t.id)
                .FirstOrDefaultAsync();
            if (subscription == null)
            {
                return null;
            }

            // The user's quiz results on this provider's quizzes, counted by badge
            var badges = await _truckDbContext.Quiz_Submissions
                .Where(qs => qs.user_id == userId && _truckDbContext.Quiz_Creations.Any(q => q.quiz_id == qs.quiz_id && q.courseadmin_id == courseAdminId))
                .Select(qs => qs.Badge)
                .ToListAsync();

            // Counts exact, case-sensitive matches: badges "Expert", "Fail" and "Expert" give
            // Expert 2, Fail 1 and 0 for the others. Any other badge text is ignored.
            return new SubscriptionWithBadgeCountDto
            {
                Subscription = subscription,
                ExpertBadgeCount = badges.Count(b => b == "Expert"),
                IntermediateBadgeCount = badges.Count(b => b == "Intermediate"),
                BeginnerBadgeCount = badges.Count(b => b == "Beginner"),
                FailBadgeCount = badges.Count(b => b == "Fail"),
            };
        }
    }
}
