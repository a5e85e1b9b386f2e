/*
 * Adds or updates an archetype of any concrete kind from its dto and returns the stored state
 * mapped back into the same dto type. The identifier taken from the address must match the one in
 * the body. An archetype not yet stored is created under that identifier. Name and modification
 * time are then written and saved through the locator.
 */
using System;
using System.Net;
using System.ServiceModel.Web;
using AutoMapper;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;
using LORVIVIO.Statistics.Server.Repository;

namespace LORVIVIO.Statistics.Server.Services
{
    public partial class ArchetypeService
    {
        #region Command Methods
        /// <summary>
        /// Adds or updates the archetype of the given kind with the specified identifier from the
        /// dto, as game assets are put.
        /// </summary>
        public TArchetypeDto PutArchetypeCommand<TArchetype, TArchetypeDto>(
            IRepositoryLocator locator, string identifier, TArchetypeDto dto)
            where TArchetypeDto : ArchetypeDto
            where TArchetype : Archetype, new()
        {
            // Rejects the request when the address and the body name different archetypes, so a
            // put can never rename an archetype's identifier.
            if (identifier != dto.Identifier)
            {
                throw new WebFaultException<String>(
                    "Archetype identifier specified in the Uri doesn't match the dto.", HttpStatusCode.BadRequest);
            }

            // The false argument lets a missing archetype come back as null, which the branch
            // below turns into a new instance.
            TArchetype archetype = GetAssetByIdentifier<TArchetype>(locator, identifier, false);
            if (archetype == null)
            {
                archetype = new TArchetype();
                // Only a new archetype gets its identifier; an existing one keeps the identifier
                // it was found by.
                archetype.Identifier = identifier;
            }

            archetype.Name = dto.Name;
            // The modification time is stamped in UTC on every put, whether or not the name
            // changed.
            archetype.ModifiedOn = DateTime.UtcNow;
            locator.SaveOrUpdate(archetype);
            // The dto is mapped from the entity after saving, so it reflects what was stored
            // rather than echoing the request.
            return Mapper.Map<TArchetype, TArchetypeDto>(archetype);
        }
        #endregion // Command Methods
    } // ArchetypeService
} // LORVIVIO.Statistics.Server.Services
