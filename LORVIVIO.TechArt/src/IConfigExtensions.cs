/*
 * Extension methods on an IConfig that resolve a project by name, run the ManagedSync tool over
 * cutscene asset folders, and send mail as the current studio's builder account. The sync blocks
 * until the tool exits and then clears the part definition cache in IProjectExtensions, so the
 * next GetPartDefinitionList call rescans the cutscene data on disk. Project lookup covers the
 * main project and its DLC projects. If no name matches, it throws ArgumentException rather than
 * returning null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Mail;
using LORVIVIO.Configuration;

namespace LORVIVIO.TechArt
{
    public static class IConfigExtensions
    {
        public static IProject GetProject(this IConfig TargetConfig, String ProjectName)
        {
            // Names match ignoring case, and the main project is tested before its DLC projects,
            // so a DLC project with the same name is never returned.
            if (String.Equals(TargetConfig.Project.Name, ProjectName, StringComparison.InvariantCultureIgnoreCase))
            {
                return TargetConfig.Project;
            }
            else
            {
                foreach (IProject DLCProject in TargetConfig.Project.DLCProjects)
                {
                    if (String.Equals(DLCProject.Name, ProjectName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return DLCProject;
                    }
                }
            }

            throw new ArgumentException(String.Format("Unknown project - {0}", ProjectName));
        }

        public static void SyncCutsceneData(this IConfig TargetConfig, Boolean SyncDLCProjects = true)
        {
            ProcessStartInfo ManagedSyncProcessStartInfo = new ProcessStartInfo();
            ManagedSyncProcessStartInfo.FileName = TargetConfig.Project.DefaultBranch.Environment.Subst(@"$(toolsroot)\techart\bin\ManagedSync\ManagedSync.exe");
            // Each substituted path ends with a space, so the DLC paths appended below form one
            // space-separated argument list.
            ManagedSyncProcessStartInfo.Arguments = TargetConfig.Project.DefaultBranch.Environment.Subst(@"$(assets)\cuts\... ");

            if (SyncDLCProjects)
            {
                foreach (IProject DLCProject in TargetConfig.Project.DLCProjects)
                {
                    ManagedSyncProcessStartInfo.Arguments += DLCProject.DefaultBranch.Environment.Subst(@"$(assets)\cuts\... ");
                }
            }

            using (Process ManagedSyncProcess = new Process { StartInfo = ManagedSyncProcessStartInfo })
            {
                ManagedSyncProcess.Start();
                ManagedSyncProcess.WaitForExit();
            }

            IProjectExtensions.ClearProjectPartDefinitionCache();
        }

        public static void SendMessageFromStudioBuilder(this IConfig TargetConfig, MailMessage Message)
        {
            using (SmtpClient SMTPClient = new SmtpClient(TargetConfig.CurrentStudio.ExchangeServer))
            {
                Message.From = new MailAddress(String.Format("{0}@{1}", TargetConfig.CurrentStudio.BuilderUser, TargetConfig.CurrentStudio.Domain));

                // With no recipients nothing is sent and no error is raised, but From has already
                // been overwritten on the caller's message.
                if (Message.To.Count > 0)
                {
                    SMTPClient.Send(Message);
                }
            }
        }
    }
}
