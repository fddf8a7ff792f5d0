using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace VAEDevKit.Tests
{
    // The mod loads once per process, so each case runs the start in a process and folder of its own.
    public class StartTests
    {
        private static string RunStart(Dictionary<string, string> jsonFiles, params string[] mods)
        {
            string appDirectory = Directory.CreateTempSubdirectory("vaedevkit").FullName;
            // Copying the whole build output puts example.dll and the assemblies it loads by name
            // side by side in the new folder.
            foreach (string file in Directory.GetFiles(AppContext.BaseDirectory))
            {
                File.Copy(file, Path.Combine(appDirectory, Path.GetFileName(file)));
            }
            Directory.CreateDirectory(Path.Combine(appDirectory, "Json"));
            foreach (var jsonFile in jsonFiles)
            {
                File.WriteAllText(Path.Combine(appDirectory, "Json", jsonFile.Key), jsonFile.Value);
            }

            var startInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            startInfo.ArgumentList.Add(Path.Combine(appDirectory, "example.dll"));
            foreach (string mod in mods)
            {
                startInfo.ArgumentList.Add(mod);
            }
            using Process process = Process.Start(startInfo);
            // Reading all output before waiting stops the child from blocking on a full output
            // pipe.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Directory.Delete(appDirectory, true);
            return output;
        }

        [Fact]
        public void RegistersEachItemWithItsPngEmbedded()
        {
            string output = RunStart(new Dictionary<string, string>
            {
                ["scope.json"] = "{\"Name\":\"Scope\"}",
                ["scope.png"] = "PNGDATA",
                ["grip.json"] = "{\"Name\":\"Grip\"}",
            }, "VanillaAttachmentsExpanded");

            // WriteAllText stores "PNGDATA" as 7 bytes, so the embedded Base64 decodes back to 7
            // bytes in the loader.
            Assert.Contains("[VAE] Registered item 'Scope' with sprite of 7 bytes.", output);
            Assert.Contains("[VAE] Registered item 'Grip' with no sprite.", output);
            Assert.Contains("Warning: [MOD2] 未找到与 'grip.json' 同名的 .png 文件，跳过图片嵌入。", output);
        }

        [Fact]
        public void RegistersNothingWhenTheOtherModIsNotLoaded()
        {
            // No mod names are passed, so the VanillaAttachmentsExpanded assembly is never loaded.
            string output = RunStart(new Dictionary<string, string> { ["grip.json"] = "{\"Name\":\"Grip\"}" });

            Assert.Contains("Error: [MOD2] 未找到 MOD1 的 AddItemByJson 方法！", output);
            Assert.DoesNotContain("[VAE] Registered item", output);
        }

        [Fact]
        public void LogsAnErrorForAFileThatIsNotValidJson()
        {
            // The JSON is cut off after the colon, so parsing it fails.
            string output = RunStart(new Dictionary<string, string> { ["broken.json"] = "{\"Name\":" }, "VanillaAttachmentsExpanded");

            Assert.Contains("Error: [MOD2] 加载物品配置时发生错误: Newtonsoft.Json.JsonReaderException", output);
            Assert.DoesNotContain("[VAE] Registered item", output);
        }
    }
}
