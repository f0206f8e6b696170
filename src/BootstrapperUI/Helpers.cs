/*
 * Static helpers that write operating system facts into the bundle engine as the string variables
 * IsLTSC and IsWin64Bit, each "true" or "false". The caller passes the running bootstrapper so
 * that the values land in its Engine. IsLTSC comes from a WMI query of the operating system SKU,
 * and IsWin64Bit from Environment.Is64BitOperatingSystem.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Management;

namespace BootstrapperUI
{
   public static class Helpers
   {
      public static void SetIsLtsc(BootstrapperApplication bootstrapper)
      {
         if (IsLtsc())
         {
            bootstrapper.Engine.StringVariables["IsLTSC"] = "true";
         }
         else
         {
            bootstrapper.Engine.StringVariables["IsLTSC"] = "false";
         }
      }

      public static void SetOsBitness(BootstrapperApplication bootstrapper)
      {
         if (Environment.Is64BitOperatingSystem)
         {
            bootstrapper.Engine.StringVariables["IsWin64Bit"] = "true";
         }
         else
         {
            bootstrapper.Engine.StringVariables["IsWin64Bit"] = "false";
         }
      }

      /// <summary>
      /// True as soon as any Win32_OperatingSystem result reports the SKU string "125". A missing
      /// value, any other SKU or any WMI exception gives false, so IsLTSC is then set to "false".
      /// </summary>
      private static bool IsLtsc()
      {
         // https://msdn.microsoft.com/en-us/library/ms724833(VS.85).aspx
         try
         {
            string query = "SELECT OperatingSystemSKU FROM win32_operatingsystem";
            using (var searcher = new ManagementObjectSearcher(query))
            {
               ManagementObjectCollection results = searcher.Get();
               foreach (ManagementObject result in results)
               {
                  if (result["OperatingSystemSKU"]?.ToString() == "125")
                  {
                     return true;
                  }
               }
            }
         }
         catch
         {
            // squelch all - nothing can be done here
         }

         return false;
      }
   }
}
