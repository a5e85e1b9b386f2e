/*
 * Loads and saves an entity's list of shader presets in the text format. LoadShaderGroup accepts
 * the block with or without a nested shadinggroup header and an optional Count. LoadAscii then
 * reads a Shaders count, a version and one entry per shader, passing each version 2 body to
 * Shader.LoadAscii. For version 1 entries with draw bucket 1 an sva file name follows, and when
 * LoadSvaFiles is set that file is loaded from under RootDir, with failures logged instead of
 * thrown. SaveAscii always writes the version 1 layout.
 */
namespace LORVIVIO.Rage.Entity
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using LORVIVIO.Base.Logging;
    using LORVIVIO.Base.Logging.Universal;
    using LORVIVIO.ManagedRage.File;

    public class ShadingGroup : EntityBase
    {
        #region Constants
        private static readonly string LOG_CTX = "ShadingGroup";
        #endregion // Constants

        #region Properties
        /// <summary>
        /// Named shader presets
        /// </summary>
        public IEnumerable<Shader> Shaders { get; private set; }

        /// <summary>
        /// Set only by LoadShaderGroup from an optional Count value and written back only when
        /// positive; it is kept apart from the number of shaders.
        /// </summary>
        public int Count { get; private set; }

        /// <summary>
        /// Remains 1 when no Vers: value is read; only 1 and 2 select an entry layout.
        /// </summary>
        public int Version { get; private set; }        

        /// <summary>
        /// Logging context.
        /// </summary>
        public IUniversalLog Log { get; private set; }

        /// <summary>
        /// When true, version 1 entries with bucket 1 have their sva file parsed into the shader
        /// during LoadAscii.
        /// </summary>
        public bool LoadSvaFiles { get; private set; }
        
        public String RootDir { get; private set; }
        #endregion // Properties

        #region Controller Methods
        /// <summary>
        /// Constructor.
        /// </summary>
        public ShadingGroup():
            this(LORVIVIO.Base.Logging.Log.StaticLog, false, null)
        {            
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="log"></param>
        public ShadingGroup(IUniversalLog log):
            this(log, false, null)
        {            
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="log"></param>
        public ShadingGroup(IUniversalLog log, bool loadSvaFiles, String rootDir)
        {
            // Shaders is created as a List, which LoadAscii relies on when it casts to add
            // entries.
            this.Shaders = new List<Shader>();
            this.Count = 0;
            this.Version = 1;
            this.Log = log;
            this.LoadSvaFiles = loadSvaFiles;
            this.RootDir = rootDir;
        }

        /// <param name="rootDir"></param>
        public void LoadSvaFilesFrom(string rootDir)
        {
            // RootDir must be set together with the flag, because Path.Combine throws
            // ArgumentNullException for a null directory.
            this.RootDir = rootDir;
            this.LoadSvaFiles = true;
        }
        #endregion // Controller Methods

        #region IEntity Interface
        public override bool LoadAscii(AsciiTokenizer tokenizer)
        {
            // The loop below runs exactly this many times and adds one Shader on each pass,
            // whatever the entries contain.
            int shaders = Convert.ToInt32(tokenizer.MatchInt("Shaders"));
            tokenizer.GetDelimiter("{");

            if (Convert.ToBoolean (tokenizer.CheckToken("Vers:")))
            {
                this.Version = Convert.ToInt32 (tokenizer.GetInt());
            }
            else
            {
                // A missing version is only reported; parsing continues with the current Version.
                Console.WriteLine("Error: Your entity.type file is too old, needs to be Vers:1/2 with presets.");
            }

            for (int i = 0; i < shaders; ++i)
            {
                String shaderName = String.Empty;
                Shader newShader = new Shader();
                int bucket = -1;

                // A version 2 entry has a skipped token, Template, another skipped token, an
                // optional Bucket value, the preset name, a skipped integer and a braced body
                // parsed by the shader itself. For versions other than 1 and 2, no entry tokens
                // are read and an empty Shader is added.
                if (this.Version == 2)
                {                   
                    tokenizer.IgnoreToken();
                    tokenizer.MatchToken("Template");
                    tokenizer.IgnoreToken();

                    if (Convert.ToBoolean(tokenizer.CheckToken("Bucket")))
                    {
                        bucket = Convert.ToInt32(tokenizer.GetInt());
                    }

                    // Load the preset
                    tokenizer.GetToken(ref shaderName, TypeFileParser.MAX_NAMELEN);

                    tokenizer.GetInt();
                    tokenizer.MatchToken("{");
                    
                    // Preset data, distance/technique/load
                    newShader.PresetName = shaderName;

                    newShader.LoadAscii(tokenizer);

                    // Applied after the shader's own load, so an explicit Bucket overrides any
                    // draw bucket read from the body.
                    if (bucket != -1)
                    {
                        newShader.DrawBucket = bucket;
                    }

                    tokenizer.MatchToken("}");
                }
                else if (this.Version == 1)
                {
                    // Get shader name
                    tokenizer.GetToken(ref shaderName, TypeFileParser.MAX_NAMELEN);
                    newShader.PresetName = shaderName;

                    // Get drawbucket
                    newShader.DrawBucket = tokenizer.GetInt();

                    // Check the drawbucket
                    if (newShader.DrawBucket == 1)
                    {
                        // Get the sva file
                        String svaFile = String.Empty;
                        // Only bucket 1 entries carry an sva file name; other buckets go straight
                        // to the next entry.
                        tokenizer.GetToken(ref svaFile, TypeFileParser.MAX_NAMELEN);
                        newShader.SvaFile = svaFile;

                        if (LoadSvaFiles)
                        {
                            String dir = this.RootDir;
                            String svaPath = Path.Combine(dir, svaFile);
                            using (BaseTokenizer svaFileTokenizer = TokenUtility.OpenTokenizedFile(svaPath))
                            {
                                // Exceptions raised inside the try, including the
                                // FileNotFoundException for a missing path, are logged and
                                // swallowed, so the shader is still added with whatever it had
                                // loaded.
                                try
                                {
                                    this.Log.MessageCtx(LOG_CTX, "Loading type file {0}.", svaFile);
                                    if (!File.Exists(svaPath))
                                        throw new FileNotFoundException(svaPath);

                                    newShader.LoadAscii(svaFileTokenizer as AsciiTokenizer);
                                }
                                catch (Exception ex)
                                {
                                    this.Log.ExceptionCtx(LOG_CTX, ex, "Exception loading type file {0}.", svaFile);
                                }
                            }
                        }
                    }
                }


                // Add the shader to the collection
                (Shaders as List<Shader>).Add(newShader);
            }
            tokenizer.GetDelimiter("}");

            return (true);
        }

        /// <summary>
        /// Writes a shadinggroup block nested twice, Count when positive, the shader count and
        /// Vers: 1, then one line per shader with its preset name, draw bucket and sva file.
        /// Shaders loaded from version 2 are written in this version 1 line form.
        /// </summary>
        public override bool SaveAscii(AsciiTokenizer tokenizer)
        {
            tokenizer.Put("shadinggroup");
            tokenizer.PutDelimiter(" {\n\t");
            tokenizer.Put("shadinggroup");
            tokenizer.PutDelimiter(" {\n\t\t");
            if (Count > 0)
            {
                tokenizer.Put("Count");
                tokenizer.PutDelimiter(" ");
                tokenizer.Put(Count);
                tokenizer.PutDelimiter("\n\t\t");
            }
            tokenizer.Put("Shaders");
            tokenizer.PutDelimiter(" ");
            tokenizer.Put(Shaders.Count());
            tokenizer.PutDelimiter("{\n");

            // Save our version type
            tokenizer.PutDelimiter("\t\t\t");
            tokenizer.Put("Vers: ");
            tokenizer.Put(1);
            tokenizer.PutDelimiter("\n");

            foreach (Shader shader in Shaders)
            {
                // Save the shader type
                tokenizer.PutDelimiter("\t\t\t");
                tokenizer.Put(shader.PresetName);
                tokenizer.PutDelimiter(" ");
                tokenizer.Put(shader.DrawBucket);
                tokenizer.Put(shader.SvaFile);
                tokenizer.PutDelimiter("\n");
                
            }
            // Closes the Shaders block and then both shadinggroup blocks, in reverse order of
            // opening.
            tokenizer.PutDelimiter("\t\t}\n");
            tokenizer.PutDelimiter("\t}\n");
            tokenizer.PutDelimiter("}\n");

            return (true);
        }
        #endregion // IEntity Interface

        #region Load/Save Functions
        /// <summary>
        /// Reads the group from the callback tokenizer. The nested form has a second shadinggroup
        /// header with its own brace, and in both forms an optional Count precedes the Shaders
        /// data. A failed LoadAscii is only reported to the console.
        /// </summary>
        public void LoadShaderGroup(ref TypeFileCbData cbData)
        {
            AsciiTokenizer tokenizer = cbData.Tokenizer;

            tokenizer.CheckToken("{");
            if (tokenizer.CheckIToken("shadinggroup"))
            {
                tokenizer.GetDelimiter("{");
                // The first check, with false, tests for Count; the second takes the keyword so
                // that GetInt reads the value after it.
                if (tokenizer.CheckToken("Count", false))
                {
                    tokenizer.CheckToken("Count");
                    Count = tokenizer.GetInt();
                }
                if (!LoadAscii(tokenizer))
                {
                    Console.WriteLine("Error: Failed to load shading group");
                }

                // Closes the nested shadinggroup block whose brace was read above; LoadAscii has
                // already consumed the Shaders block's brace.
                tokenizer.GetDelimiter("}");
            }
            else
            {
                if (tokenizer.CheckToken("Count", false))
                {
                    tokenizer.CheckToken("Count");
                    Count = tokenizer.GetInt();
                }
                if (!LoadAscii(tokenizer))
                {
                    Console.WriteLine("Error: Failed to load shading group");
                }
                // Closes the group's block after LoadAscii has consumed the Shaders block.
                tokenizer.GetDelimiter("}");
            }
        }
        #endregion // Load/Save Functions
    } // ShadingGroup
} // LORVIVIO.Rage.Entity
