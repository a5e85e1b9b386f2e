using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.ServiceContract;

namespace LORVIVIO.Statistics.Client.ServiceClients
{
    /// <summary>
    /// Represents a wcf client for the <see cref="IArchetypeService"/>.
    /// </summary>
    public class ArchetypeClient : ClientBaseEx<IArchetypeService>, IArchetypeService
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="ArchetypeClient"/> class.
        /// </summary>
        public ArchetypeClient()
            : base()
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="ArchetypeClient"/> class.
        /// </summary>
        /// <param name="displayMessageBox">
        /// When true a message box will be displayed if the endpoint for the service cannot be found.
        /// </param>
        public ArchetypeClient(bool displayMessageBox)
            : base(displayMessageBox)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="ArchetypeClient"/> class that talks to the
        /// given statistics server.
        /// </summary>
        public ArchetypeClient(IServer server)
            : base(server)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="ArchetypeClient"/> class with the binding and
        /// address given in code instead of configuration.
        /// </summary>
        public ArchetypeClient(Binding binding, EndpointAddress remoteAddress, bool displayMessageBox)
            : base(binding, remoteAddress, displayMessageBox)
        {
        }
        #endregion // Constructors

        #region IArchetypeService Implementation
        /// <summary>
        /// Retrieves all of the archetypes from the statistics database.
        /// </summary>
        /// <returns>
        /// An <see cref="ArchetypeDtos"/> object representing the archetypes held by the statistics database.
        /// </returns>
        public ArchetypeDtos GetAll()
        {
            // As with every method in this client, an endpoint failure is reported through
            // ExecuteCommand and then rethrown.
            return ExecuteCommand(() => Channel.GetAll());
        }

        /// <summary>
        /// Retrieves all of the drawable archetypes from the statistics database.
        /// </summary>
        /// <returns>
        /// An <see cref="ArchetypeDtos"/> object representing the drawable archetypes held by the statistics database.
        /// </returns>
        public ArchetypeDtos GetAllDrawables()
        {
            // The result comes straight from the service, with no filtering or merging on this
            // side.
            return ExecuteCommand(() => Channel.GetAllDrawables());
        }

        /// <summary>
        /// Creates the specified drawable on the statistics database.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the archetype to create a drawable archetype for.
        /// </param>
        /// <param name="dto">
        /// The archetype instance that represents the drawable to create.
        /// </param>
        /// <returns>
        /// The newly created drawable archetype instance with the correct id.
        /// </returns>
        public DrawableArchetypeDto PutDrawable(string identifier, DrawableArchetypeDto dto)
        {
            // The returned DTO carries the server-assigned id; the dto passed in is not updated.
            return ExecuteCommand(() => Channel.PutDrawable(identifier, dto));
        }

        /// <summary>
        /// Puts the specified collection of archetype objects onto the statistics database.
        /// </summary>
        /// <param name="dtos">
        /// A collection of archetype objects to put onto the database.
        /// </param>
        public void PutDrawables(ArchetypeDtos dtos)
        {
            // The whole collection is sent in one call, and the raised object graph limit covers
            // large batches.
            ExecuteCommand(() => Channel.PutDrawables(dtos));
        }

        /// <summary>
        /// Retrieves all of the fragment archetypes from the statistics database.
        /// </summary>
        /// <returns>
        /// An <see cref="ArchetypeDtos"/> object representing the fragment archetypes held by the statistics database.
        /// </returns>
        public ArchetypeDtos GetAllFragments()
        {
            // This method works exactly like GetAllDrawables, but calls the fragment operation.
            return ExecuteCommand(() => Channel.GetAllFragments());
        }

        /// <summary>
        /// Puts the specified collection of fragment archetype objects onto the statistics database.
        /// </summary>
        /// <param name="dtos">
        /// A collection of fragment archetype objects to put onto the database.
        /// </param>
        public void PutFragments(ArchetypeDtos dtos)
        {
            // Fragments are uploaded in a single request; no splitting into smaller batches
            // happens here.
            ExecuteCommand(() => Channel.PutFragments(dtos));
        }

        /// <summary>
        /// Creates the specified fragment on the statistics database.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the archetype to create a fragment archetype for.
        /// </param>
        /// <param name="dto">
        /// The archetype instance that represents the fragment to create.
        /// </param>
        /// <returns>
        /// The newly created fragment archetype instance with the correct id.
        /// </returns>
        public FragmentArchetypeDto PutFragment(String identifier, FragmentArchetypeDto dto)
        {
            // The identifier names the archetype that the fragment is created for.
            return ExecuteCommand(() => Channel.PutFragment(identifier, dto));
        }

        /// <summary>
        /// Retrieves all of the stated anim archetypes from the statistics database.
        /// </summary>
        /// <returns>
        /// An <see cref="ArchetypeDtos"/> object representing the stated anim archetypes held by the statistics database.
        /// </returns>
        public ArchetypeDtos GetAllStatedAnims()
        {
            // This method works exactly like GetAllDrawables, but calls the stated anim operation.
            return ExecuteCommand(() => Channel.GetAllStatedAnims());
        }

        /// <summary>
        /// Puts the specified collection of stated anim archetype objects onto the statistics database.
        /// </summary>
        /// <param name="dtos">
        /// A collection of stated anim archetype objects to put onto the database.
        /// </param>
        public void PutStatedAnims(ArchetypeDtos dtos)
        {
            // Stated anims are uploaded in a single request.
            ExecuteCommand(() => Channel.PutStatedAnims(dtos));
        }

        /// <summary>
        /// Creates the specified stated anim on the statistics database.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the archetype to create a stated anim archetype for.
        /// </param>
        /// <param name="dto">
        /// The archetype instance that represents the stated anim to create.
        /// </param>
        /// <returns>
        /// The newly created stated anim archetype instance with the correct id.
        /// </returns>
        public StatedAnimArchetypeDto PutStatedAnim(String identifier, StatedAnimArchetypeDto dto)
        {
            // Take the id from the returned instance, not from the dto passed in.
            return ExecuteCommand(() => Channel.PutStatedAnim(identifier, dto));
        }

        /// <summary>
        /// Retrieves all of the interior archetypes from the statistics database.
        /// </summary>
        /// <returns>
        /// An <see cref="ArchetypeDtos"/> object representing the interior archetypes held by the statistics database.
        /// </returns>
        public ArchetypeDtos GetAllInteriors()
        {
            // This method works exactly like GetAllDrawables, but calls the interior operation.
            return ExecuteCommand(() => Channel.GetAllInteriors());
        }

        /// <summary>
        /// Puts the specified collection of interior archetype objects onto the statistics database.
        /// </summary>
        /// <param name="dtos">
        /// A collection of interior archetype objects to put onto the database.
        /// </param>
        public void PutInteriors(ArchetypeDtos dtos)
        {
            // Interiors are uploaded in a single request.
            ExecuteCommand(() => Channel.PutInteriors(dtos));
        }

        /// <summary>
        /// Creates the specified interior on the statistics database.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the archetype to create a interior archetype for.
        /// </param>
        /// <param name="dto">
        /// The archetype instance that represents the interior to create.
        /// </param>
        /// <returns>
        /// The newly created interior archetype instance with the correct id.
        /// </returns>
        public InteriorArchetypeDto PutInterior(String identifier, InteriorArchetypeDto dto)
        {
            // The identifier names the archetype that the interior is created for.
            return ExecuteCommand(() => Channel.PutInterior(identifier, dto));
        }
        #endregion // IArchetypeService Implementation
    } // ArchetypeClient
} // LORVIVIO.Statistics.Client.ServiceClients
