/*
 * Liaison d'un poste ou d'un outil avec le service de réplication : ouverture et connexion
 * de l'utilisateur, envoi des requêtes et lecture de leurs réponses (RepMessage).
 */
using System;
using NetworkLayer.Comm;
using TemplateObjet;

namespace RepClient
{
    /// <summary>
    /// Codes de réponse du service : 0 pour le succès, puis les actions d'erreur du démon.
    /// </summary>
    public enum ErrorCodes
    {
        Ok = TALDABEXDaemonAction.NoError,
        UnknowedCmd = TALDABEXDaemonAction.UnknowedCmd,
        UnknowedErr = TALDABEXDaemonAction.UnknowedErr,
        BadFormattedCmd = TALDABEXDaemonAction.BadFormattedCmd,
        BadArgs = TALDABEXDaemonAction.BadArgs,
        TooBadMsgNumber = TALDABEXDaemonAction.TooBadMsgNumber,
        PacketLoose = TALDABEXDaemonAction.PacketLoose,
        ServerFull = TALDABEXDaemonAction.ServerFull,
    }

    /// <summary>
    /// Réglages de l'ouverture d'une liaison.
    /// </summary>
    public class OpenConfig
    {
        /// <summary>Accepter le certificat du service sans le vérifier.</summary>
        public bool ignore_certificate;

        /// <summary>Ouvrir la liaison sans connecter d'utilisateur (lecture du certificat, secours).</summary>
        public bool LogInEmergencyMode;
    }

    /// <summary>
    /// La réponse du service à une requête : son code et ses données (ou le texte de l'erreur).
    /// </summary>
    public class RepMessage
    {
        public readonly ErrorCodes AnswerCode;

        public readonly string StrErr;

        public RepMessage(TALDABEXPacket Response)
        {
            AnswerCode = (ErrorCodes)Response.AnswerCode;
            StrErr = Response.Data;
        }
    }

    public class RepStream : TALDABEXClient
    {
        /// <summary>Commande de connexion de l'utilisateur : identifiant et mot de passe, une ligne chacun.</summary>
        public const string CmdLogin = "LOGIN";

        /// <summary>L'utilisateur connecté (vide en mode de secours).</summary>
        public InfosSession.Utilisateur CurrentUser { get; private set; } = new InfosSession.Utilisateur();

        /// <summary>Le service auquel la liaison est ouverte.</summary>
        public InfosSession.Service CurrentService { get; private set; } = new InfosSession.Service();

        /// <summary>Les droits de l'utilisateur connecté.</summary>
        public IOLicence.Rights CurrentRights { get; private set; } = new IOLicence.Rights();

        /// <summary>La licence installée sur le poste, lue à l'ouverture (sans licence : elle n'accorde rien).</summary>
        public IOLicence.IOLicence CurrentLicence { get; private set; } = new IOLicence.IOLicence();

        /// <summary>
        /// Ouvre la liaison avec le service et y connecte l'utilisateur ; un refus lève une exception.
        /// </summary>
        public void Open(ProgressTraitment tt, string Host, string User, string Password, OpenConfig Config, int Port)
        {
            Connect(tt, Host, Port, Config.ignore_certificate);
            CurrentLicence = new IOLicence.IOLicence();
            if (!Config.LogInEmergencyMode)
            {
                RepMessage reponse = Send(tt, TALDABEXPacket.BuildQuery(CmdLogin, User + "\n" + Password));
                if (reponse.AnswerCode != ErrorCodes.Ok)
                {
                    Close();
                    throw new UnauthorizedAccessException(reponse.StrErr != "" ? reponse.StrErr : reponse.AnswerCode.ToString());
                }
                InfosSession infos = InfosSession.LoadFromXML(reponse.StrErr);
                CurrentUser = infos.User;
                CurrentService = infos.Serv;
                CurrentRights = new IOLicence.Rights();
                foreach (int droit in infos.Droits)
                    CurrentRights.Add((IOLicence.CSTRights)droit);
            }
        }

        public RepMessage Send(ProgressTraitment tt, TALDABEXPacket Packet)
        {
            return new RepMessage(SendQuery(tt, Packet));
        }

        /// <summary>
        /// Envoie une ligne de commande : la commande, puis ses données après le premier espace.
        /// </summary>
        public RepMessage Send(ProgressTraitment tt, string Command)
        {
            int espace = Command.IndexOf(' ');
            return Send(tt, espace < 0 ? TALDABEXPacket.BuildQuery(Command, "") : TALDABEXPacket.BuildQuery(Command.Substring(0, espace), Command.Substring(espace + 1)));
        }
    }
}
