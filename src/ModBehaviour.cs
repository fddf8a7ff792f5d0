/*
 * Connects this mod to another loaded mod and hands it item definitions. On setup it finds a
 * public static method in an assembly loaded by the other mod, using reflection. It then reads
 * every .json file in a "Json" folder next to this mod's DLL. Where a PNG with the same base name
 * exists, its bytes are embedded as Base64 under "EmbeddedSpritePath". Each resulting JSON text is
 * passed to that method. The state lives in static fields shared by all instances, and FindMod1Api
 * must fill addItemMethod before LoadItems invokes it.
 */
using Duckov.Modding;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace VAEDevKit
{
    // 注意：类名必须是 ModBehaviour
    public class ModBehaviour : Duckov.Modding.ModBehaviour
    {
        // --- MOD1 API 信息 ---
        private const string MOD1_ASSEMBLY_NAME = "VanillaAttachmentsExpanded";
        /// <summary>
        /// The type name must include its namespace and the method must be public and static, or
        /// the lookup leaves addItemMethod null and no items load.
        /// </summary>
        private const string MOD1_API_CLASS_NAME = "VanillaAttachmentsExpanded.JsonItemLoader";
        private const string MOD1_METHOD_NAME = "RegisterItemFromJsonString";

        /// <summary>
        /// Null until FindMod1Api succeeds. It is invoked with a null target because the method is
        /// static, and it takes one string argument.
        /// </summary>
        private static MethodInfo addItemMethod;
        /// <summary>
        /// Becomes true after the first attempt whether or not the API was found, so later
        /// OnAfterSetup calls skip both the search and the loading.
        /// </summary>
        private static bool isInitialized = false;

        // 当 MOD 初始化完成时调用一次，用于建立与 MOD1 的连接并加载物品
        protected override void OnAfterSetup()
        {
            string assemblyLocation = Assembly.GetExecutingAssembly().Location;
            string modDirectory = Path.GetDirectoryName(assemblyLocation);
            string jsonFolderPath = Path.Combine(modDirectory, "Json");
            if (!Directory.Exists(jsonFolderPath))
            {
                Directory.CreateDirectory(jsonFolderPath);
            }

            // The guard sits after the folder check, so the Json folder is still ensured on every
            // call.
            if (isInitialized) return; // 防止重复加载

            FindMod1Api();
            if (addItemMethod == null)
            {
                Debug.LogError("[MOD2] 未找到 MOD1 的 AddItemByJson 方法！请确保已安装并启用了 MOD1。");
                isInitialized = true; // 即使失败也标记为已初始化，防止无限重试
                return;
            }

            LoadItems(); // 在找到 API 后加载物品
            isInitialized = true;
        }

        private static void FindMod1Api()
        {
            // Only assemblies already loaded in the current AppDomain are searched, so the other
            // mod must be loaded before this runs.
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.GetName().Name == MOD1_ASSEMBLY_NAME)
                {
                    Debug.Log("[VAEDevKit] 匹配到正确的程序集 " + assembly.GetName().Name + "！");
                    Type loaderType = assembly.GetType(MOD1_API_CLASS_NAME);
                    if (loaderType != null)
                    {
                        addItemMethod = loaderType.GetMethod(MOD1_METHOD_NAME, BindingFlags.Public | BindingFlags.Static);
                        if (addItemMethod != null)
                        {
                            Debug.Log("[VAEDevKit] 成功链接到 VAE 的 API！");
                            // The loop stops at the first full match. If the named assembly lacks
                            // the type or method, the loop moves on through the remaining
                            // assemblies.
                            break;
                        }
                    }
                }
            }
        }

        // 物品加载逻辑
        private static void LoadItems()
        {
            // A bad file is logged and skipped: a JSON parse error or an exception from the
            // invoked method stops only that file, and the later files are still sent.
            foreach (string jsonFilePath in GetJsonFilePaths())
            {
                try
                {
                    // 读取JSON配置
                    string jsonConfig = File.ReadAllText(jsonFilePath);

                    // 解析JSON配置
                    JObject json = JObject.Parse(jsonConfig);

                    // 1. 构造与JSON文件同名的PNG图片路径
                    string imagePath = Path.ChangeExtension(jsonFilePath, ".png");

                    // 2. 检查图片是否存在
                    if (File.Exists(imagePath))
                    {
                        // 3. 读取图片，转换为Base64字符串
                        byte[] imageBytes = File.ReadAllBytes(imagePath);
                        // Base64 grows data by about 4/3, so a 3000-byte PNG becomes a
                        // 4000-character string. The assignment below replaces any
                        // EmbeddedSpritePath value already in the file.
                        string base64Image = Convert.ToBase64String(imageBytes);

                        // 4. 将Base64字符串设置到EmbeddedSpritePath字段中
                        json["EmbeddedSpritePath"] = base64Image;

                        Debug.Log($"[MOD2] 成功嵌入图片 '{Path.GetFileName(imagePath)}' 到 JSON 中。");
                    }
                    else
                    {
                        // 如果找不到对应的PNG，保留原样
                        Debug.LogWarning($"[MOD2] 未找到与 '{Path.GetFileName(jsonFilePath)}' 同名的 .png 文件，跳过图片嵌入。");
                    }

                    // 将JObject转换回字符串
                    string finalJsonString = json.ToString();

                    // 调用 MOD1 的方法，传入最终的JSON字符串
                    addItemMethod.Invoke(null, new object[] { finalJsonString });
                    // This is reached only if Invoke returns normally. An exception from the
                    // target arrives wrapped in a TargetInvocationException, which the catch below
                    // logs.
                    Debug.Log($"[MOD2] 已加载配置文件 {Path.GetFileName(jsonFilePath)} 并发送给 MOD1。");
                }
                catch (Exception ex)
                {
                    Debug.LogError($"[MOD2] 加载物品配置时发生错误: {ex.ToString()}");
                }
            }
        }

        /// <summary>
        /// Returns full paths of the files matching "*.json" in that folder, or an empty array,
        /// which makes LoadItems do nothing.
        /// </summary>
        private static string[] GetJsonFilePaths()
        {
            string assemblyLocation = Assembly.GetExecutingAssembly().Location;
            string modDirectory = Path.GetDirectoryName(assemblyLocation);
            string jsonFolderPath = Path.Combine(modDirectory, "Json");

            // 如果 Json 目录不存在，创建它并返回一个空数组
            if (!Directory.Exists(jsonFolderPath))
            {
                Directory.CreateDirectory(jsonFolderPath);
                return new string[0];
            }

            // 否则，获取所有 .json 文件并返回
            return Directory.GetFiles(jsonFolderPath, "*.json");
        }
    }
}
