using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Services.AssetPack;
using LORVIVIO.Tests.PipelineProcessors;
using Xunit;
using Directory = System.IO.Directory;
using File = System.IO.File;

namespace LORVIVIO.Tests.PipelineProcessorVehicle
{
    [Collection("RS_TOOLSROOT")]
    public class VehiclePreProcessTests
    {
        [Fact]
        public void NewStyleVehicleIsFabricatedAndPackedPerLodDescriptionIntoTheSinglePlayerRpf()
        {
            using (PipelineToolsRoot root = new PipelineToolsRoot())
            {
                root.Write(Path.Combine(root.Branch.Assets, "vehicles", "lods", "lodhiearchydef.xml"),
                    "<lods><platform value=\"x64\"><mode value=\"sp\"><split value=\"default\"><lod level=\"high\" source=\"hi\"/></split></mode></platform></lods>");
                string vehicles = Path.Combine(root.Branch.Export, "levels", "vehicles");
                Directory.CreateDirectory(vehicles);
                using (ZipFile zip = new ZipFile())
                {
                    zip.AddEntry("car.idr", "drawable");
                    zip.Save(Path.Combine(vehicles, "car.veh.zip"));
                }
                ProcessorBase vehicle = (ProcessorBase)root.Processor("LORVIVIO.Pipeline.Processor.Vehicle.PreProcess");
                IContentNode rpf = root.Tree.CreateFile(Path.Combine(root.Branch.Processed, "vehicles.rpf"));
                IProcess process = root.Tree.CreateProcess(vehicle, new[] { root.Tree.CreateDirectory(vehicles, "*.zip", false) }, new[] { rpf });
                process.State = ProcessState.Created; // as the content tree gives it

                IEnumerable<IContentNode> sync;
                IEnumerable<IProcess> resultant;
                Assert.True(vehicle.Prebuild(root.Param, process, root.Processors, root.Tree, out sync, out resultant));
                Assert.Empty(resultant);
                Assert.True(vehicle.Prebuild(root.Param, process, root.Processors, root.Tree, out sync, out resultant));

                string schedule = Path.Combine(root.Branch.Project.Cache, "convert", "dev", "vehicles", "car", "asset_pack_schedule.xml");
                IDictionary<string, DuplicateBehaviour> archives = new AssetPackScheduleFile(root.Tree, schedule).Assets
                    .ToDictionary(a => Path.GetFileName(((IFilesystemNode)a.Key).AbsolutePath), a => a.Value.Item2);
                Assert.Equal(DuplicateBehaviour.ThrowError, archives["car.ift.zip"]);
                Assert.Equal(DuplicateBehaviour.Combine, archives["car.itd.zip"]);

                IProcess singlePlayer = resultant.Single(p => p != null && p.Outputs.Contains(rpf));
                Assert.Equal("LORVIVIO.Pipeline.Processor.Platform.RagePreprocessor", singlePlayer.ProcessorClassName);
                Assert.Equal(new[] { "car.ift.zip", "car.itd.zip" },
                    singlePlayer.Inputs.Cast<IFilesystemNode>().Select(n => Path.GetFileName(n.AbsolutePath)).OrderBy(n => n));

                // The LOD generator fabricates the description's data folder from the extracted vehicle.
                IProcess lods = resultant.Single(p => p != null && p.ProcessorClassName == "LORVIVIO.Pipeline.Processor.Vehicle.LodGenerator");
                string extracted = Path.Combine(((IFilesystemNode)lods.Inputs.Single()).AbsolutePath, "hi");
                root.Write(Path.Combine(extracted, "entity.type"),
                    "Version: 103\nlodgroup {\n\tmesh {\n\t\thigh 1 body.mesh 0 30.0\n\t\tmed none 60.0\n\t\tlow none 90.0\n\t\tvlow none 120.0\n\t\tradius 1.5\n\t}\n}\n");
                root.Write(Path.Combine(extracted, "body.mesh"), "mesh");
                Assert.True(((IProcessorWithLocalBuild)root.Processor(lods.ProcessorClassName)).BuildLocal(root.Param, new[] { lods }));
                Assert.Equal("mesh", File.ReadAllText(Path.Combine(((IFilesystemNode)lods.Outputs.First()).AbsolutePath, "x64", "Default", "Default", "body.mesh")));
            }
        }
    }
}
