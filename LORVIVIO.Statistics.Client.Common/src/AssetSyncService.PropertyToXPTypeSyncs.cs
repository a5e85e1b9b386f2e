/*
 * Gathers game asset data from branch text files, statistics XML config files and vehicle/weapon
 * collections, and sends each kind of asset to the statistics server through a client built on
 * m_server. Each public Sync method brackets its work with Log.Profile and Log.ProfileEnd, creates
 * its own client and disposes it through a using block. Shop items, vehicles and weapons are
 * collected first for the main branch and then for the default branch of every DLC project in the
 * branch's project config. The Sync methods share no state apart from the branch, m_server and the
 * loaded collections, so callers can run them in any order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.XPath;
using AutoMapper;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Security.Cryptography;
using LORVIVIO.Interop.Bugstar;
using LORVIVIO.Model.Asset.GameText;
using LORVIVIO.Model.Asset.Util;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Model.Common.RadioStation;
using LORVIVIO.Model.Vehicle;
using LORVIVIO.Model.Weapon;
using LORVIVIO.Platform;
using LORVIVIO.Statistics.Client.ServiceClients;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.Model.GameAssets;
using Language = LORVIVIO.Model.Common.GameText.Language;
using StatUnlock = LORVIVIO.Statistics.Common.UnlockType;
using ShopType = LORVIVIO.Statistics.Common.ShopType;

namespace LORVIVIO.Statistics.Client.Common
{
    public partial class AssetSyncService
    {

        #region Public Functions

        /// <summary>
        /// Reads the property names from the freemode text file and passes them to the
        /// server keyed by the hash of their labels.
        /// </summary>
        public void SyncProperties()
        {
            Log.Profile("Syncing Properties");
            // The text path is resolved through the branch environment, so $(text) expands to that
            // branch's text folder.
            String path = Branch.Environment.Subst(@"$(text)\American\americanNetFreemode.txt");

            // If the file is missing or parsing fails, this dictionary is left empty or partly
            // filled, and it is still sent to the server further down.
            IDictionary<uint, String> propertyNames = new Dictionary<uint, String>();
            try
            {
                if (File.Exists(path))
                {
                    using (StreamReader reader = new StreamReader(path))
                    {
                        // A hash of 0 means no label is waiting for its name line.
                        uint hash = 0;
                        String line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            // The pattern has to match the whole line, so a label with leading or
                            // trailing spaces or extra text is not picked up. For example
                            // "[MP_PROP_12]" matches but " [MP_PROP_12]" does not.
                            if (Regex.IsMatch(line, @"^\[MP_PROP_\d+\]$"))
                            {
                                // The brackets are stripped so that only the bare label, e.g.
                                // "MP_PROP_12", is hashed.
                                String itemName = line.Trim().Trim(new char[] { '[', ']' });
                                hash = OneAtATime.ComputeHash(itemName);
                            }
                            else if (hash != 0)
                            {
                                // The first line after a label becomes that label's name. If the
                                // same label appears twice, the later name overwrites the earlier
                                // one.
                                propertyNames[hash] = line;
                                // Resetting the hash means only one line is taken per label, and
                                // any following lines are ignored until the next label.
                                hash = 0;
                            }
                        }
                    }
                }
                else
                {
                    Log.Error("{0} item hash file doesn't exist.", path);
                }
            }
            catch (Exception e)
            {
                Log.ToolException(e, "Error parsing the {0} file to extract the item hashes.", path);
            }

            // This is a separate try block, so the server update still runs with whatever names
            // were gathered before a parse error.
            try
            {
                using (GameAssetClient client = new GameAssetClient(m_server))
                {
                    client.UpdateProperties(propertyNames);
                }
            }
            catch (Exception ex)
            {
                Log.ToolException(ex, "Unhandled exception while syncing memory names.");
            }

            Log.ProfileEnd();
        }

        /// <summary>
        /// Syncs the radio stations contained within this branch to the server.
        /// </summary>
        public void SyncRadioStations()
        {
            Log.Profile("Syncing Radio Stations");
            try
            {
                // Each station is reduced to its internal name and friendly name, which is all the
                // server call receives.
                IList<FriendlyGameAsset> stations = new List<FriendlyGameAsset>();
                foreach (IRadioStation station in RadioStations)
                {
                    stations.Add(
                        new FriendlyGameAsset(
                        station.Name, station.FriendlyName));
                }

                using (GameAssetClient client = new GameAssetClient(m_server))
                {
                    client.UpdateRadioStations(stations);
                }
            }
            catch (Exception ex)
            {
                Log.ToolException(ex, "Unhandled exception while syncing radio stations.");
            }

            Log.ProfileEnd();
        }

        public void SyncRanks()
        {
            Log.Profile("Syncing Ranks");

            // Load the ranks xml file and create the ranks from it before sending it to the
            // server.
            String path = this.Branch.Environment.Subst(@"$(toolsconfig)\config\statistics\ranks.xml");
            // If ranks.xml is missing, nothing is sent and nothing is logged.
            if (File.Exists(path))
            {
                IList<Rank> ranks = new List<Rank>();
                // Loading and parsing happen outside the try below, so malformed XML or a
                // non-numeric level or xp throws out of this method.
                XDocument document = XDocument.Load(path);
                foreach (XElement node in document.XPathSelectElements("/ranks/rank"))
                {
                    XAttribute levelAttr = node.Attribute("level");
                    XAttribute xpAttr = node.Attribute("xp");
                    XAttribute nameAttr = node.Attribute("name");
                    // A rank needs both level and xp. A name is optional and becomes null when
                    // absent, so <rank level="3" xp="800"/> yields Level 3, Experience 800 and
                    // Name null.
                    if (levelAttr != null && xpAttr != null)
                    {
                        Rank newRank = new Rank();
                        // UInt32.Parse rejects negative numbers, decimals and empty strings with
                        // an exception.
                        newRank.Level = UInt32.Parse(levelAttr.Value);
                        newRank.Experience = UInt32.Parse(xpAttr.Value);
                        newRank.Name = nameAttr != null ? nameAttr.Value : null;
                        ranks.Add(newRank);
                    }
                }

                try
                {
                    using (GameAssetClient client = new GameAssetClient(m_server))
                    {
                        client.UpdateRanks(ranks);
                    }
                }
                catch (Exception ex)
                {
                    Log.ToolException(ex, "Unhandled exception while syncing unlocks.");
                }
            }

            Log.ProfileEnd();
        }

        public void SyncRooms()
        {
            Log.Profile("Syncing Rooms");

            try
            {
                using (RoomClient client = new RoomClient(m_server))
                {
                    // Hierarchies whose owning level is named "None" are skipped. All remaining
                    // levels share the single room client opened above.
                    IEnumerable<IMapHierarchy> filteredHierachies =
                        MapHierarchies.Values.Where(item => item.OwningLevel.Name != "None");

                    foreach (IMapHierarchy hierarchy in filteredHierachies)
                    {
                        Log.Message("Processing level {0}", hierarchy.OwningLevel.Name);

                        // Prop and interior archetypes are preloaded once per hierarchy, before
                        // any of its sections request statistics.
                        PreloadPropAndInteriorArchetypes(hierarchy);

                        foreach (IMapSection section in hierarchy.AllSections)
                        {
                            Log.Debug("Updating rooms for section {0}.", section.Name);
                            // Statistics are requested for the whole section before its archetypes
                            // and rooms are read.
                            section.RequestAllStatistics(false);

                            // Only interior archetypes carry rooms, so every other archetype type
                            // is filtered out.
                            foreach (IInteriorArchetype archetype in section.Archetypes.OfType<IInteriorArchetype>())
                            {
                                foreach (IRoom room in archetype.Rooms)
                                {
                                    // The room is converted with the AutoMapper configuration and
                                    // stored under its hash as a string key.
                                    RoomDto dto = Mapper.Map<IRoom, RoomDto>(room);
                                    client.PutAsset(room.Hash.ToString(), dto);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ToolException(ex, "Unhandled exception while syncing rooms.");
            }

            Log.ProfileEnd();
        }

        public void SyncShops()
        {
            Log.Profile("Syncing Shops");

            // Load the shops xml file and create the shops from it before sending it to the
            // server.
            String path = this.Branch.Environment.Subst(@"$(toolsconfig)\config\statistics\shops.xml");
            // If shops.xml is missing, no shops are sent and nothing is logged.
            if (File.Exists(path))
            {
                IList<Shop> shops = new List<Shop>();
                XDocument document = XDocument.Load(path);
                foreach (XElement node in document.XPathSelectElements("/shops/shop"))
                {
                    XAttribute nameAttr = node.Attribute("name");
                    XAttribute typeAttr = node.Attribute("type");
                    XAttribute friendlyNameAttr = node.Attribute("friendly_name");
                    // A shop is created only when name, type and friendly_name are all present.
                    // Elements missing any of them are skipped silently.
                    if (nameAttr != null && typeAttr != null && friendlyNameAttr != null)
                    {
                        Shop newShop = new Shop(nameAttr.Value, friendlyNameAttr.Value, 
                            (ShopType)Enum.Parse(typeof(ShopType), typeAttr.Value));
                        shops.Add(newShop);
                    }
                }

                try
                {
                    using (GameAssetClient client = new GameAssetClient(m_server))
                    {
                        client.UpdateShops(shops);
                    }
                }
                catch (Exception ex)
                {
                    Log.ToolException(ex, "Unhandled exception while syncing shops.");
                }
            }

            Log.ProfileEnd();
        }

        public void SyncShopItems()
        {
            Log.Profile("Syncing Shop Items");

            // One client is used for the main branch and for every DLC project. There is no try
            // here, so an exception aborts the remaining DLC projects.
            using (GameAssetClient client = new GameAssetClient(m_server))
            {
                Log.Debug("Syncing main shop items");
                IList<ShopItem> mainShopItems = GetMainShopItems(Branch);
                if (mainShopItems.Any())
                {
                    client.UpdateShopItems(mainShopItems);
                }

                foreach (IProject project in Branch.Project.Config.DLCProjects.Values)
                {
                    Log.Debug("Syncing shop items for DLC: {0}", project.Name);
                    // DLC shop items come from the DLC content files of the project's default
                    // branch, not from the plain text files used for the main branch.
                    IList<ShopItem> shopItems = GetDLCShopItems(project.DefaultBranch);
                    // Each DLC list is sent even when it is empty.
                    client.UpdateShopItems(shopItems);
                }
            }

            Log.ProfileEnd();
        }

        private IList<ShopItem> GetMainShopItems(IBranch branch)
        {
            IList<ShopItem> shopItems = new List<ShopItem>();
            // The "soda" item is always added first, with no category or subcategory.
            shopItems.Add(new ShopItem("soda", "Soda", null, null));

            // Load the xml file which contains the category and subcategory information.
            IDictionary<String, Tuple<String, String>> categoryInformation =
                GetShopItemsCategoryInformation();

            IList<String> filesToUse = new List<String>();
            // Four text files are read in this order: shops, vehicles, weapons and then menu.
            // Their items are appended to the result in the same order.
            filesToUse.Add(branch.Environment.Subst(c_shopsFile));
            filesToUse.Add(branch.Environment.Subst(c_vehiclesFile));
            filesToUse.Add(branch.Environment.Subst(c_weaponsFile));
            filesToUse.Add(branch.Environment.Subst(c_menuFile));

            foreach (String filepath in filesToUse)
            {
                // A new dictionary is made for each file, so a label that appears in two files
                // produces two ShopItems. Within one file, a later label overwrites an earlier
                // one.
                IDictionary<String, String> fileItems = new Dictionary<String, String>();
                try
                {
                    if (File.Exists(filepath))
                    {
                        using (StreamReader reader = new StreamReader(filepath))
                        {
                            String itemName = null;
                            String line;
                            while ((line = reader.ReadLine()) != null)
                            {
                                // Any line starting with "[" counts as a label here, which is
                                // looser than the exact pattern used for properties.
                                if (line.StartsWith("["))
                                {
                                    String tempName = line.Trim().Trim(new char[] { '[', ']' });
                                    if (tempName.Contains(":"))
                                    {
                                        // Only the part before the first colon is kept, so
                                        // "[ITEM_A:2]" becomes "ITEM_A".
                                        tempName = tempName.Split(new char[] { ':' })[0];
                                    }
                                    itemName = tempName;
                                }
                                else if (itemName != null)
                                {
                                    // Name lines of 255 characters or more are dropped. The label
                                    // is still cleared, so that item is not added at all.
                                    if (line.Length < 255)
                                    {
                                        fileItems[itemName] = line;
                                    }

                                    itemName = null;
                                }
                            }
                        }
                    }
                    else
                    {
                        Log.Error("{0} item hash file doesn't exist.", filepath);
                    }
                }
                catch (Exception e)
                {
                    Log.ToolException(e, "Error parsing the {0} file to extract the item hashes.",
                        filepath);
                }

                // Items parsed before an exception in this file are still added, because this loop
                // runs after the catch.
                foreach (KeyValuePair<String, String> kvp in fileItems)
                {
                    String category = null;
                    String subCategory = null;
                    // Items with no entry in shopitems.xml get null for both category and
                    // subcategory.
                    if (categoryInformation.ContainsKey(kvp.Key))
                    {
                        category = categoryInformation[kvp.Key].Item1;
                        subCategory = categoryInformation[kvp.Key].Item2;
                    }
                    shopItems.Add(new ShopItem(kvp.Key, kvp.Value, category, subCategory));
                }
            }

            return shopItems;
        }

        private IList<ShopItem> GetDLCShopItems(IBranch branch)
        {
            IList<ShopItem> shopItems = new List<ShopItem>();
            // The English game text is loaded once and passed to every GetShopItems call below, so
            // all four kinds of DLC file use the same text lookup.
            GameTextCollection gtCollection = new GameTextCollection(branch);
            gtCollection.LoadLanguage(Language.English);

            // Load the shop items from all required files into the returned collection.
            foreach (String filepath in DLCContentUtil.GetFilenames(branch, "TATTOO_SHOP_DLC_FILE"))
            {
                // The files for each content key are processed in the order DLCContentUtil returns
                // them: tattoo, vehicle, apparel and then weapon, and their items are appended in
                // that order.
                shopItems.AddRange(GetShopItems(filepath, gtCollection));
            }

            foreach (String filepath in DLCContentUtil.GetFilenames(branch, "VEHICLE_SHOP_DLC_FILE"))
            {
                shopItems.AddRange(GetShopItems(filepath, gtCollection));
            }

            foreach (String filepath in DLCContentUtil.GetFilenames(branch, "SHOP_PED_APPAREL_META_FILE"))
            {
                shopItems.AddRange(GetShopItems(filepath, gtCollection));
            }

            foreach (String filepath in DLCContentUtil.GetFilenames(branch, "WEAPON_SHOP_INFO_METADATA_FILE"))
            {
                shopItems.AddRange(GetShopItems(filepath, gtCollection));
            }

            return shopItems;
        }

        private IDictionary<String, Tuple<String, String>> GetShopItemsCategoryInformation()
        {
            String path = this.Branch.Environment.Subst(@"$(toolsconfig)\config\statistics\shopitems.xml");

            IDictionary<String, Tuple<String, String>> categoryInformation =
                new Dictionary<String, Tuple<String, String>>();
            // If shopitems.xml is missing, an empty map is returned and every main shop item ends
            // up without a category.
            if (File.Exists(path))
            {
                XDocument document = XDocument.Load(path);
                // The map is built from category/subcategory/item nesting. For example, an item
                // "ITEM" inside subcategory "B" of category "A" maps "ITEM" to ("A", "B").
                foreach (XElement node in document.XPathSelectElements("/shopitems/category"))
                {
                    XAttribute categoryNameAttr = node.Attribute("name");
                    // A category or subcategory without a name attribute is skipped together with
                    // every item inside it.
                    if (categoryNameAttr != null)
                    {
                        foreach (XElement subCategory in node.Elements("subcategory"))
                        {
                            XAttribute subCategoryNameAttr = subCategory.Attribute("name");
                            if (subCategoryNameAttr != null)
                            {
                                foreach (XElement item in subCategory.Elements("item"))
                                {
                                    XAttribute itemNameAttr = item.Attribute("name");
                                    if (itemNameAttr != null)
                                    {
                                        // An item name listed under more than one subcategory
                                        // keeps only the last pair found.
                                        categoryInformation[itemNameAttr.Value] =
                                            Tuple.Create(categoryNameAttr.Value, subCategoryNameAttr.Value);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return categoryInformation;
        }

        public void SyncTVShows()
        {
            String path = this.Branch.Environment.Subst(@"$(toolsconfig)\config\statistics\tv_shows.xml");

            Log.Profile("Syncing TV Show");
            try
            {
                // The helper receives the element path and the attribute selectors for the asset
                // name and the friendly name. Any error it raises is caught below, so a bad file
                // is logged rather than thrown.
                IList<FriendlyGameAsset> assets = LoadAssetsWithFriendlyNameFromFile(
                    path, "/tv_shows/tv_show", "@asset_name", "@friendly_name");

                using (GameAssetClient client = new GameAssetClient(m_server))
                {
                    client.UpdateTVShows(assets);
                }
            }
            catch (Exception ex)
            {
                Log.ToolException(ex, "Unhandled exception while syncing tv shows.");
            }
            Log.ProfileEnd();
        }

        public void SyncUnlocks()
        {
            Log.Profile("Syncing Unlocks");

            // Load the unlocks xml file and create the unlocks from it before sending it to the
            // server.
            String path = this.Branch.Environment.Subst(@"$(toolsconfig)\config\statistics\unlocks.xml");
            // If unlocks.xml is missing, nothing is sent and nothing is logged.
            if (File.Exists(path))
            {
                IList<Unlock> unlocks = new List<Unlock>();
                // The XML loading and parsing below sit outside the try, so a bad rank number or
                // unknown unlock type throws out of this method.
                XDocument document = XDocument.Load(path);
                foreach (XElement node in document.XPathSelectElements("/unlocks/unlock"))
                {
                    XAttribute nameAttr = node.Attribute("name");
                    XAttribute rankAttr = node.Attribute("rank");
                    XAttribute typeAttr = node.Attribute("type");
                    // An unlock needs a name, a rank and a type. Elements missing any of them are
                    // skipped.
                    if (nameAttr != null && rankAttr != null && typeAttr != null)
                    {
                        Unlock newUnlock = new Unlock();
                        newUnlock.Name = nameAttr.Value;
                        newUnlock.Rank = UInt32.Parse(rankAttr.Value);
                        // The type text has to match a member name of StatUnlock exactly, or
                        // Enum.Parse throws.
                        newUnlock.UnlockType = (StatUnlock)Enum.Parse(typeof(StatUnlock), typeAttr.Value);
                        unlocks.Add(newUnlock);
                    }
                }

                try
                {
                    using (GameAssetClient client = new GameAssetClient(m_server))
                    {
                        client.UpdateUnlocks(unlocks);
                    }
                }
                catch (Exception ex)
                {
                    Log.ToolException(ex, "Unhandled exception while syncing unlocks.");
                }
            }

            Log.ProfileEnd();
        }

        /// <summary>
        /// Syncs all vehicles to the server list
        /// </summary>
        public void SyncVehicles()
        {
            Log.Profile("Syncing Vehicles");

            // Vehicles are built from source control for the main branch first. The null third
            // argument is passed through to the factory unchanged.
            IVehicleCollection vehicles =
                VehicleFactory.CreateCollection(DataSource.SourceControl, this.Branch, null);
            this.SyncVehicles(vehicles);

            foreach (IProject project in this.Branch.Project.Config.DLCProjects.Values)
            {
                vehicles =
                    VehicleFactory.CreateCollection(DataSource.SourceControl, project.DefaultBranch, null);
                // Each collection goes through the private overload, which catches and logs its
                // own exceptions, so a failure while sending one project's vehicles does not stop
                // later projects.
                this.SyncVehicles(vehicles);
            }

            Log.ProfileEnd();
        }

        private void SyncVehicles(IVehicleCollection collection)
        {
            try
            {
                using (VehicleClient client = new VehicleClient(m_server))
                {
                    foreach (IVehicle vehicle in collection)
                    {
                        Log.Debug("Updating {0}", vehicle.Name);
                        // All stats are loaded before the DTO is filled, which is needed before
                        // the category is read.
                        vehicle.LoadAllStats();
                        VehicleDto dto = new VehicleDto();
                        dto.Name = vehicle.Name;
                        // The hash string serves both as the DTO identifier and as the key given
                        // to PutAsset.
                        dto.Identifier = vehicle.Hash.ToString();
                        // GameName and Name both receive the vehicle's name.
                        dto.GameName = vehicle.Name;
                        dto.FriendlyName = vehicle.FriendlyName;
                        dto.Category = vehicle.Category.ToString();
                        client.PutAsset(dto.Identifier, dto);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ToolException(ex, "Unhandled exception while syncing vehicles.");
            }
        }

        public void SyncWeapons()
        {
            Log.Profile("Syncing Weapons");

            // This follows the same main-branch-then-DLC order as vehicle syncing.
            IWeaponCollection weapons =
                WeaponFactory.CreateCollection(DataSource.SourceControl, this.Branch, null);
            this.SyncWeapons(weapons);

            foreach (IProject project in this.Branch.Project.Config.DLCProjects.Values)
            {
                weapons =
                    WeaponFactory.CreateCollection(DataSource.SourceControl, project.DefaultBranch, null);
                this.SyncWeapons(weapons);
            }

            Log.ProfileEnd();
        }

        private void SyncWeapons(IWeaponCollection collection)
        {
            try
            {
                using (WeaponClient client = new WeaponClient(m_server))
                {
                    // Unlike vehicles, weapons are not asked to load stats before their fields are
                    // copied.
                    foreach (IWeapon weapon in collection)
                    {
                        Log.Debug("Updating {0}", weapon.Name);
                        WeaponDto dto = new WeaponDto();
                        dto.Name = weapon.Name;
                        // As with vehicles, the weapon hash string is both the identifier and the
                        // PutAsset key.
                        dto.Identifier = weapon.Hash.ToString();
                        dto.FriendlyName = weapon.FriendlyName;
                        dto.ModelName = weapon.ModelName;
                        dto.StatName = weapon.StatName;
                        dto.Category = weapon.Category.ToString();
                        client.PutAsset(dto.Identifier, dto);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ToolException(ex, "Unhandled exception while syncing vehicles.");
            }
        }

        public void SyncWebSites()
        {
            String path = this.Branch.Environment.Subst(@"$(toolsconfig)\config\statistics\websites.xml");

            Log.Profile("Syncing Websites");
            try
            {
                // The same "@name" selector is passed for both selector arguments, so every
                // website uses its name attribute for both values the helper reads.
                IDictionary<uint, String> assets = LoadAssetsFromFile(
                    path, "/websites/website", "@name", "@name");

                using (GameAssetClient client = new GameAssetClient(m_server))
                {
                    client.UpdateWebsites(assets);
                }
            }
            catch (Exception ex)
            {
                Log.ToolException(ex, "Unhandled exception while syncing memory names.");
            }
            Log.ProfileEnd();
        }

        public void SyncXPCategories()
        {
            Log.Profile("Syncing XP categories");

            // XP categories and XP types are both read from xp.xml, using different element paths.
            String path = this.Branch.Environment.Subst(@"$(toolsconfig)\config\statistics\xp.xml");

            try
            {
                // Categories are taken from /xp/categories/category, with name and friendly_name
                // attributes.
                IList<FriendlyGameAsset> categories = LoadAssetsWithFriendlyNameFromFile(
                    path, "/xp/categories/category", "@name", "@friendly_name");

                using (GameAssetClient client = new GameAssetClient(m_server))
                {
                    client.UpdateXPCategories(categories);
                }
            }
            catch (Exception ex)
            {
                Log.ToolException(ex, "Unhandled exception while syncing experience categories.");
            }

            Log.ProfileEnd();
        }

        public void SyncXPTypes()
        {
            Log.Profile("Syncing XP types");

            String path = this.Branch.Environment.Subst(@"$(toolsconfig)\config\statistics\xp.xml");

            try
            {
                // Types are taken from /xp/types/type, in the same shape as the categories.
                IList<FriendlyGameAsset> types = LoadAssetsWithFriendlyNameFromFile(
                    path, "/xp/types/type", "@name", "@friendly_name");

                using (GameAssetClient client = new GameAssetClient(m_server))
                {
                    client.UpdateXPTypes(types);
                }
            }
            catch (Exception ex)
            {
                Log.ToolException(ex, "Unhandled exception while syncing experience types.");
            }

            Log.ProfileEnd();
        }

        #endregion // Public Functions
    } // AssetSyncService
} // LORVIVIO.Statistics.Client.Common
