using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using NHibernate;
using NHibernate.Criterion;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats;
using LORVIVIO.Statistics.Domain.Entities.GameAssetStats;
using LORVIVIO.Statistics.Domain.Entities.GameAssetStats.Animation;
using LORVIVIO.Statistics.Server.Context;
using LORVIVIO.Statistics.Server.Repository;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.ServiceContract;
using System.ServiceModel;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;

namespace LORVIVIO.Statistics.Server.Services
{
    /// <summary>
    /// Represents a archetype providing the service implementation.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
                     ConcurrencyMode = ConcurrencyMode.Multiple)]
    public partial class ArchetypeService : ServiceBase, IArchetypeService
    {
        #region Constructor(s)

        /// <summary>
        /// Initialises a new instance of the <see cref="ArchetypeService"/> class.
        /// </summary>
        /// <param name="server"></param>
        public ArchetypeService(IServer server)
            : base(server)
        {
        }
        #endregion

        #region IArchetypeService Methods

        /// <summary>
        /// Gets all the archetype.
        /// </summary>
        /// <returns></returns>
        public ArchetypeDtos GetAll()
        {
            // Reads run through ExecuteCommand without the read-only flag, so on a writable server
            // they use a writable transaction.
            return this.ExecuteCommand(locator => 
                {
                    return this.GetAllCommand(locator);
                });
        }

        /// <summary>
        /// Gets all the drawable archetypes.
        /// </summary>
        /// <returns></returns>
        public ArchetypeDtos GetAllDrawables()
        {
            return this.ExecuteCommand(locator =>
                {
                    return this.GetAllCommand<DrawableArchetype>(locator);                    
                });
        }

        /// <summary>
        /// Puts a list of drawable archetypes to the server.
        /// </summary>
        /// <param name="dtos"></param>
        public void PutDrawables(ArchetypeDtos dtos)
        {
            this.ExecuteCommand(locator =>
                {
                    // The whole list is stored inside one transaction managed by ExecuteCommand.
                    this.PutArchetypesCommand<DrawableArchetype, DrawableArchetypeDto>(locator, dtos);   
                });
        }

        /// <summary>
        /// Puts the specified data transfer object to the server.
        /// </summary>
        /// <param name="identifier"></param>
        /// <param name="dto"></param>
        /// <returns></returns>
        public DrawableArchetypeDto PutDrawable(string identifier, DrawableArchetypeDto dto)
        {
            return this.ExecuteCommand(locator =>
                {
                    // The identifier passed by the caller is used, not one read from the dto.
                    return this.PutArchetypeCommand<DrawableArchetype, DrawableArchetypeDto>(locator, identifier, dto);                   
                });
        }

        /// <summary>
        /// Gets all the fragment archetypes.
        /// </summary>
        /// <returns></returns>
        public ArchetypeDtos GetAllFragments()
        {
            return this.ExecuteCommand(locator =>
            {
                    return this.GetAllCommand<FragmentArchetype>(locator);
                });
        }

        /// <summary>
        /// Puts a list of fragment archetypes to the server.
        /// </summary>
        /// <param name="dtos"></param>
        public void PutFragments(ArchetypeDtos dtos)
        {
            this.ExecuteCommand(locator =>
            {
                this.PutArchetypesCommand<FragmentArchetype, FragmentArchetypeDto>(locator, dtos);
            });
        }

        /// <summary>
        /// Puts the specified data transfer object to the server.
        /// </summary>
        /// <param name="identifier"></param>
        /// <param name="dto"></param>
        /// <returns></returns>
        public FragmentArchetypeDto PutFragment(string identifier, FragmentArchetypeDto dto)
        {
            return this.ExecuteCommand(locator =>
                {
                    return this.PutArchetypeCommand<FragmentArchetype, FragmentArchetypeDto>(locator, identifier, dto);
                });
        }

        /// <summary>
        /// Gets all the stated anim archetypes.
        /// </summary>
        /// <returns></returns>
        public ArchetypeDtos GetAllStatedAnims()
        {
            return this.ExecuteCommand(locator =>
                {
                    return this.GetAllCommand<StatedAnimArchetype>(locator);
                });
        }

        /// <summary>
        /// Puts a list of stated anim archetypes to the server.
        /// </summary>
        /// <param name="dtos"></param>
        public void PutStatedAnims(ArchetypeDtos dtos)
        {
            this.ExecuteCommand(locator =>
                {
                    this.PutArchetypesCommand<StatedAnimArchetype, StatedAnimArchetypeDto>(locator, dtos);
                });
        }

        /// <summary>
        /// Puts the specified data transfer object to the server.
        /// </summary>
        /// <param name="identifier"></param>
        /// <param name="dto"></param>
        /// <returns></returns>
        public StatedAnimArchetypeDto PutStatedAnim(string identifier, StatedAnimArchetypeDto dto)
        {
            return this.ExecuteCommand(locator =>
            {
                return this.PutArchetypeCommand<StatedAnimArchetype, StatedAnimArchetypeDto>(locator, identifier, dto);
            });
        }

        /// <summary>
        /// Gets all the interior archetypes.
        /// </summary>
        /// <returns></returns>
        public ArchetypeDtos GetAllInteriors()
        {
            return this.ExecuteCommand(locator =>
            {
                    return this.GetAllCommand<InteriorArchetype>(locator);
                });
        }

        /// <summary>
        /// Puts a list of interior archetypes to the server.
        /// </summary>
        /// <param name="dtos"></param>
        public void PutInteriors(ArchetypeDtos dtos)
        {
            this.ExecuteCommand(locator =>
            {
                this.PutArchetypesCommand<InteriorArchetype, InteriorArchetypeDto>(locator, dtos);
            });
        }

        /// <summary>
        /// Puts the specified data transfer object to the server.
        /// </summary>
        /// <param name="identifier"></param>
        /// <param name="dto"></param>
        /// <returns></returns>
        public InteriorArchetypeDto PutInterior(string identifier, InteriorArchetypeDto dto)
        {
            return this.ExecuteCommand(locator =>
            {
                return this.PutArchetypeCommand<InteriorArchetype, InteriorArchetypeDto>(locator, identifier, dto);
            });
        }
        #endregion // IArchetypeService Methods

        #region Command Methods

        /// <summary>
        /// Gets all the archetypes.
        /// </summary>
        /// <param name="locator"></param>
        public ArchetypeDtos GetAllCommand(IRepositoryLocator locator)
        {
            // Querying the base Archetype type lets NHibernate return every mapped subtype in one
            // result.
            IQueryable<Archetype> archetypes = locator.FindAll<Archetype>();
            // AutoMapper enumerates the query here, so the database is hit inside the open
            // transaction.
            return new ArchetypeDtos() { Items = Mapper.Map<IQueryable<Archetype>, List<ArchetypeDto>>(archetypes) };
        }

        /// <summary>
        /// Gets all the archetypes of the type supplied.
        /// </summary>
        /// <typeparam name="TArchetype"></typeparam>
        /// <param name="locator"></param>
        /// <returns></returns>
        public ArchetypeDtos GetAllCommand<TArchetype>(IRepositoryLocator locator)
            where TArchetype : Archetype
        {
            IQueryable<TArchetype> archetypes = locator.FindAll<TArchetype>();
            // The result is always typed as the base ArchetypeDto list, whatever TArchetype is, so
            // callers must test each item's runtime type.
            return new ArchetypeDtos() { Items = Mapper.Map<IQueryable<TArchetype>, List<ArchetypeDto>>(archetypes) };
        }

        /// <summary>
        /// Puts the archetypes of the requested type in the specified list to the database.
        /// </summary>
        /// <param name="locator"></param>
        /// <param name="dtos"></param>
        public void PutArchetypesCommand<TArchetype, TArchetypeDto>(
            IRepositoryLocator locator, ArchetypeDtos dtos)
            where TArchetypeDto : ArchetypeDto
            where TArchetype : Archetype, new()
        {
            // Put each archetype in the list that is of the requested type
            foreach (ArchetypeDto dto in dtos.Items)
            {
                // A list may mix archetype kinds; items of other dto types are skipped silently,
                // and an empty list stores nothing.
                if (dto is TArchetypeDto)
                {
                    // Each item is stored using its own Identifier, so items sharing an identifier
                    // are written in list order within one transaction.
                    this.PutArchetypeCommand<TArchetype, TArchetypeDto>(locator, dto.Identifier, (TArchetypeDto)dto);
                }
            }
        }
        #endregion // Command Methods
    } // ArchetypeService
} // LORVIVIO.Statistics.Server.Services
