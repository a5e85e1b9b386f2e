using System;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using System.ServiceModel;

namespace LORVIVIO.Statistics.Common.ServiceContract
{
    /// <summary>
    /// Contract of the statistics server's Archetype service.
    /// </summary>
    [ServiceContract]
    public interface IArchetypeService
    {
        #region Methods
        /// <summary>
        /// Retrieves all of the archetypes from the statistics database.
        /// </summary>
        /// <returns>
        /// An <see cref="ArchetypeDtos"/> object representing the archetypes held by the statistics database.
        /// </returns>
        [OperationContract]
        ArchetypeDtos GetAll();

        /// <summary>
        /// Retrieves all of the drawable archetypes from the statistics database.
        /// </summary>
        /// <returns>
        /// An <see cref="ArchetypeDtos"/> object representing the drawable archetypes held by the statistics database.
        /// </returns>
        [OperationContract]
        ArchetypeDtos GetAllDrawables();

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
        [OperationContract]
        DrawableArchetypeDto PutDrawable(string identifier, DrawableArchetypeDto dto);

        /// <summary>
        /// Puts the specified collection of archetype objects onto the statistics database.
        /// </summary>
        /// <param name="dtos">
        /// A collection of archetype objects to put onto the database.
        /// </param>
        [OperationContract]
        void PutDrawables(ArchetypeDtos dtos);

        /// <summary>
        /// Retrieves all of the fragment archetypes from the statistics database.
        /// </summary>
        /// <returns>
        /// An <see cref="ArchetypeDtos"/> object representing the fragment archetypes held by the statistics database.
        /// </returns>
        [OperationContract]
        ArchetypeDtos GetAllFragments();

        /// <summary>
        /// Puts the specified collection of fragment archetype objects onto the statistics database.
        /// </summary>
        /// <param name="dtos">
        /// A collection of fragment archetype objects to put onto the database.
        /// </param>
        [OperationContract]
        void PutFragments(ArchetypeDtos dtos);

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
        [OperationContract]
        FragmentArchetypeDto PutFragment(String identifier, FragmentArchetypeDto dto);

        /// <summary>
        /// Retrieves all of the stated anim archetypes from the statistics database.
        /// </summary>
        /// <returns>
        /// An <see cref="ArchetypeDtos"/> object representing the stated anim archetypes held by the statistics database.
        /// </returns>
        [OperationContract]
        ArchetypeDtos GetAllStatedAnims();

        /// <summary>
        /// Puts the specified collection of stated anim archetype objects onto the statistics database.
        /// </summary>
        /// <param name="dtos">
        /// A collection of stated anim archetype objects to put onto the database.
        /// </param>
        [OperationContract]
        void PutStatedAnims(ArchetypeDtos dtos);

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
        [OperationContract]
        StatedAnimArchetypeDto PutStatedAnim(String identifier, StatedAnimArchetypeDto dto);

        /// <summary>
        /// Retrieves all of the interior archetypes from the statistics database.
        /// </summary>
        /// <returns>
        /// An <see cref="ArchetypeDtos"/> object representing the interior archetypes held by the statistics database.
        /// </returns>
        [OperationContract]
        ArchetypeDtos GetAllInteriors();

        /// <summary>
        /// Puts the specified collection of interior archetype objects onto the statistics database.
        /// </summary>
        /// <param name="dtos">
        /// A collection of interior archetype objects to put onto the database.
        /// </param>
        [OperationContract]
        void PutInteriors(ArchetypeDtos dtos);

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
        [OperationContract]
        InteriorArchetypeDto PutInterior(String identifier, InteriorArchetypeDto dto);
        #endregion // Methods
    } // IArchetypeService
} // LORVIVIO.Statistics.Common.ServiceContract namespace
