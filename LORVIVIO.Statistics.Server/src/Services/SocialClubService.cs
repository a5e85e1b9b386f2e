using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using NHibernate.Criterion;
using NHibernate.Linq;
using NHibernate.Transform;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Enum;
using LORVIVIO.Statistics.Common.Model.SocialClub;
using LORVIVIO.Statistics.Common.ServiceContract;
using LORVIVIO.Statistics.Common.Vertica;
using LORVIVIO.Statistics.Domain;
using LORVIVIO.Statistics.Domain.Entities.GameAssets.Minigames;
using LORVIVIO.Statistics.Domain.Entities.SocialClub;
using LORVIVIO.Statistics.Domain.Filters;
using LORVIVIO.Statistics.Server.Execution;
using LORVIVIO.Statistics.Server.Repository;

namespace LORVIVIO.Statistics.Server.Services
{
    /// <summary>
    /// One shared instance serves concurrent calls, so the service must keep no per-request state
    /// in fields; each call works only through the locator it is handed.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class SocialClubService : ServiceBase, ISocialClubService
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="SocialClubService"/> class with the
        /// specified server details.
        /// </summary>
        /// <param name="server">
        /// The server instance that this service should use for connecting to the
        /// backing database.
        /// </param>
        public SocialClubService(IServer server)
            : base(server)
        {
        }

        /// <summary>
        /// Gets a list of all the countries that are stored in the database.
        /// </summary>
        /// <returns>
        /// A list of country instances that represent the countries stored in the database.
        /// </returns>
        public List<Country> GetCountries()
        {
            // Runs inside a read-only command, so the query must not change data; the locator is
            // valid only for the duration of the lambda.
            return ExecuteReadOnlyCommand(
                (IRepositoryLocator locator) => GetCountriesCommand(locator));
        }

        /// <summary>
        /// Gets a list of all the countries that are stored in the database.
        /// </summary>
        /// <returns>
        /// A list of country instances that represent the countries stored in the database.
        /// </returns>
        private List<Country> GetCountriesCommand(IRepositoryLocator locator)
        {
            // Projects just Name and CountryCode, aliased to the Country model's Name and Code
            // properties so AliasToBean can fill them; Id is not projected and stays at its
            // default. Sorting is done by the database, by name ascending.
            DetachedCriteria criteria = DetachedCriteria.For<SocialClubCountry>()
                .SetProjection(
                    Projections.ProjectionList()
                        .Add(Projections.Property("Name"), "Name")
                        .Add(Projections.Property("CountryCode"), "Code")
                )
                .AddOrder(Order.Asc("Name"))
                .SetResultTransformer(Transformers.AliasToBean(typeof(Country)));
            // An empty table yields an empty list rather than null being passed on by this method.
            IList<Country> countries = locator.FindAll<SocialClubCountry, Country>(criteria);

            return countries.ToList<Country>();
        }

        /// <summary>
        /// Creates a new country in the database.
        /// </summary>
        /// <param name="country">The country to create in the database.</param>
        public Country CreateCountry(Country country)
        {
            // The second argument is passed as false; Id is only known after the save inside the
            // command.
            return ExecuteCommand(
                (IRepositoryLocator locator) => CreateCountryCommand(locator, country), false);
        }

        private Country CreateCountryCommand(IRepositoryLocator locator, Country modelCountry)
        {
            // Only code and name are copied; any Id sent by the caller is ignored and replaced by
            // the one the save assigns.
            SocialClubCountry country = new SocialClubCountry();
            country.CountryCode = modelCountry.Code;
            country.Name = modelCountry.Name;

            locator.Save<SocialClubCountry>(country);
            // Writes the new key back onto the caller's model, so the returned object is the same
            // instance that was passed in.
            modelCountry.Id = country.Id;

            return modelCountry;
        }
    } // SocialClubService
} // LORVIVIO.Statistics.Server.Services
