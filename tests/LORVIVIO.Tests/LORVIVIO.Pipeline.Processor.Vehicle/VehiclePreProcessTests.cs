/*
 * Builds a vehicle preprocess through the engine from a directory of zipped vehicles and checks
 * the whole chain. The car is extracted into the convert cache, an asset pack schedule is written,
 * and the result is packed into the vehicles rpf for Win64. The lod definition names one high lod
 * taken from the zip's hi folder, and the entity type in that folder points its high lod at
 * body.mesh. Finally the car.yft entry in the rpf is opened as a zip and its body.mesh must hold
 * the original text.
 */
using System;
using System.IO;
using System.Linq;
using Ionic.Zip;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Tests.PipelineProcessors;
using Xunit;
using Directory = System.IO.Directory;
using File = System.IO.File;
using Pf = LORVIVIO.Platform.Platform;

namespace LORVIVIO.Tests.PipelineProcessorVehicle
{
    [Collection("RS_TOOLSROOT")]
    public class VehiclePreProcessTests
    {
        [Fact]
        public void NewStyleVehicleIsExtractedFabricatedPerLodDescriptionAndPackedIntoTheSinglePlayerRpf()
        {
            using (PipelineToolsRoot root = new PipelineToolsRoot())
            {
                // One platform, one sp mode and one split, holding a single high lod whose source
                // is the hi folder inside each vehicle zip.
                root.Write(Path.Combine(root.Branch.Assets, "vehicles", "lods", "lodhiearchydef.xml"),
                    "<lods><platform value=\"x64\"><mode value=\"sp\"><split value=\"default\"><lod level=\"high\" source=\"hi\"/></split></mode></platform></lods>");
                string vehicles = Path.Combine(root.Branch.Export, "levels", "vehicles");
                Directory.CreateDirectory(vehicles);
                using (ZipFile zip = new ZipFile())
                {
                    // Only the high lod names a mesh, body.mesh; the med, low and vlow lods are
                    // none.
                    zip.AddEntry("hi/entity.type", "Version: 103\nlodgroup {\n\tmesh {\n\t\thigh 1 body.mesh 0 30.0\n\t\tmed none 60.0\n\t\tlow none 90.0\n\t\tvlow none 120.0\n\t\tradius 1.5\n\t}\n}\n");
                    zip.AddEntry("hi/body.mesh", "mesh");
                    zip.Save(Path.Combine(vehicles, "car.veh.zip"));
                }
                IContentNode rpf = root.Tree.CreateAsset("$(target)/vehicles.rpf", Pf.Independent);
                IProcess process = root.Tree.CreateProcess(root.Processor("LORVIVIO.Pipeline.Processor.Vehicle.PreProcess"),
                    new[] { root.Tree.CreateDirectory(vehicles, "*.zip", false) }, new[] { rpf });
                process.State = ProcessState.Created; // as the content tree gives it

                Assert.Equal(true, root.Build(process));

                // The per-vehicle cache folder is named car, after car.veh.zip without its
                // .veh.zip ending.
                string cache = Path.Combine(root.Branch.Project.Cache, "convert", "dev", "vehicles", "car");
                Assert.True(File.Exists(Path.Combine(cache, "asset_pack_schedule.xml")));
                // The yft entry inside the rpf is itself a zip, so it is extracted to memory and
                // rewound to position 0 before it is read as one.
                MemoryStream resource = new MemoryStream();
                using (ZipFile packed = ZipFile.Read(Path.Combine(root.Branch.Targets[Pf.Win64].ResourcePath, "vehicles.rpf")))
                    packed.Entries.Single(e => e.FileName.EndsWith("car.yft")).Extract(resource);
                resource.Position = 0;
                using (ZipFile fragment = ZipFile.Read(resource))
                    Assert.Equal("mesh", new StreamReader(fragment.Entries.Single(e => e.FileName.EndsWith("body.mesh")).OpenReader()).ReadToEnd());
            }
        }
    }
}
