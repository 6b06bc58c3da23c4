/*
 * Imports models queued in the tmpmodele table. Each pending row's JSON is deserialized and passed
 * to the model creator. The row is then cleared through the replicator, and any error text is
 * stored back on it. A lock-guarded pair of static counters decides whether a call queries the
 * table at all, so two overlapping calls never work on the same batch. Processed and failed counts
 * go into a summary, and a failure triggers an HTML alert mail to the profiles registered for
 * programming-error alerts.
 */
using norroZo;
using norroZo.IMail;
using RepGestionBase;
using RepGestionSQL;
using System;
using System.Text;

namespace mellaNia.Utilitaire
{
    public class UtilitaireTmpModele
    {
        public UtilitaireTmpModele()
        {
        }

        /// <summary>
        /// A call queries only while this exceeds controleTmpX. It is raised after each run whose
        /// query returned rows, and because it is public it can also be raised from outside.
        /// </summary>
        public static long controleTmp = 1;
        public static object _TmpModeleLock = new object();
        /// <summary>
        /// Starts below controleTmp, so the first call runs. Example: 1 &gt; 0 runs and sets this
        /// to 1, and rows found raise controleTmp to 2, so the next call runs too. A run that reads
        /// no rows leaves 1 == 1, and later calls skip the query.
        /// </summary>
        static long controleTmpX = 0;

        /// <summary>
        /// Returns true when the query returned any row, even if every row was too recent or
        /// failed. It returns false when nothing was read or the gate skipped the query.
        /// </summary>
        public static bool Traitement(ContexteReplicateur ctx)
        {
            norroZo.Utilitaire.CronTache.CronTacheRunOutArgs outArgs = new norroZo.Utilitaire.CronTache.CronTacheRunOutArgs();
            outArgs.IsError = false;
            int cpt = 0;
            int cpterreur = 0;
            bool test = false;
            using (ctx.UseLog("Importation TmpModele"))
            {
                using (ContexteMetier _ctxTmp = ctx.GetNewConnexion())
                {
                    bool test2 = false;
                    lock (_TmpModeleLock)
                    {
                        // Testing and copying under one lock lets only one of two concurrent calls
                        // through until controleTmp is raised again.
                        if (controleTmp > controleTmpX)
                        {
                            test2 = true;
                            controleTmpX = controleTmp;
                        }
                    }
                    if (test2)
                    {
                        // Takes the oldest rows first, at most 5000 per call, and excludes
                        // quarantined rows.
                        _ctxTmp.SQLReader("SELECT no_tmpmodele, datemodele, modele " + " FROM tmpmodele" + " WHERE datemodele is not null and tmpmodele.quarantaine = 0" + " ORDER BY datemodele limit 5000", delegate (SQLReaderResult data)
                        {
                            test = true;
                            long noTmp = data.DataReader.GetInt64(0);
                            DateTime dateMaj = data.DataReader.GetDateTime(1);
                            // Rows stamped within the last 60 seconds are left untouched, so a
                            // later run picks them up. They still count as read for the gate.
                            if ((DateTime.Now - dateMaj).TotalSeconds > 60)
                            {
                                string modele = data.DataReader.GetString(2);
                                string resultmaj = string.Empty;
                                if (string.IsNullOrEmpty(modele))
                                {
                                    ctx.Logs.Warning("Impossible de lire les informations modèles : " + noTmp);
                                    // An empty model counts as processed, not failed. Its row is
                                    // still cleared below, with an empty error text.
                                    cpt++;
                                }
                                else
                                {
                                    Importateur.IModeleNew.StructureModele model = null;
                                    try
                                    {
                                        model = TemplateObjet.SerializableJSON<Importateur.IModeleNew.StructureModele>.LoadFromJSON(modele);
                                        resultmaj = Importateur.IModeleNew.CreationModele(ctx, model, true);
                                    }
                                    catch (Exception ex)
                                    {
                                        // Any parsing or creation exception becomes the error
                                        // text, or the exception's type name when its message is
                                        // empty.
                                        resultmaj = string.IsNullOrEmpty(ex.Message) ? ex.GetType().Name : ex.Message;
                                    }
                                    // A non-empty result from CreationModele means failure. The
                                    // model is still null here if parsing threw, hence the
                                    // null-conditional accesses.
                                    if (resultmaj != "" && resultmaj != null)
                                    {
                                        ctx.Logs.Warning(string.Format("{0}-{1}-{2}-{3}-{4}-{5}", model?.Code_Modele, model?.Niveau1?.LibelleRensaren, model?.Niveau2?.LibelleRensaren, model?.Niveau3?.LibelleRensaren, model?.Niveau4?.LibelleRensaren, noTmp));
                                        ctx.Logs.Warning(resultmaj);
                                        outArgs.IsError = true;
                                        cpterreur++;
                                    }
                                    else
                                    {
                                        ctx.Logs.Info(string.Format("{0}-{1}-{2}-{3}-{4}-{5}", model.Code_Modele, model?.Niveau1?.LibelleRensaren, model?.Niveau2?.LibelleRensaren, model?.Niveau3?.LibelleRensaren, model?.Niveau4?.LibelleRensaren, noTmp));
                                    }
                                    cpt++;
                                }
                                // The first update clears datemodele and switches off
                                // auto_importation, but only where the date is at most one second
                                // past the value read. A row re-stamped in the meantime therefore
                                // keeps its date and is processed next time. The second update
                                // overwrites erreur, so a success clears a stored error.
                                try
                                {
                                    //on met a jour la base source
                                    ctx.SendToReplicateur(new RepGestionBase.Replication.InsUpdateConditionMagic("tmpmodele", new[] { new RepGestionBase.Replication.Field("datemodele", "%nil%"), new RepGestionBase.Replication.Field("auto_importation", false) }, string.Format("no_tmpmodele = {0} and datemodele <= '{1}'", noTmp, RepCommon.StringSQL.FormatSQLDateTime(dateMaj.AddSeconds(1)))));
                                    //on met le fichier a jour pour faire persister l'erreur
                                    ctx.SendToReplicateur(new RepGestionBase.Replication.InsUpdateMagic("tmpmodele", new[] { new RepGestionBase.Replication.Field("erreur", resultmaj) }, noTmp.ToString()));
                                }
                                catch (Exception ex)
                                {
                                    // A failed update is only logged, and the delegate then
                                    // returns normally.
                                    ctx.Logs.Error(ex, "Erreur lors de la mise à jour du modèle temporaire : " + noTmp);
                                }
                            }
                            return;
                        }
                        );
                        // The gate reopens only when at least one row was read.
                        if (test)
                        {
                            lock (_TmpModeleLock)
                            {
                                controleTmp++;
                            }
                        }
                    }
                }
            }

            outArgs.Message = string.Format("Traitement de l'importation des modèles temporaires terminé. {0} modèles traités dont {1} en erreur", cpt, cpterreur);
            // The mail goes out only when a model's creation failed; empty models do not trigger
            // it.
            if (outArgs.IsError == true)
            {
                StringBuilder sb = new StringBuilder();
                //Body
                sb.AppendLine("<p class=\"salutations\">");
                sb.AppendLine(LoadResources.LoadPack.Translate("Bonjour,"));
                sb.AppendLine("</p>");
                sb.AppendLine("<p>");
                sb.AppendLine(LoadResources.LoadPack.Translate("Vous recevez ce message pour vous prévenir que conformément à votre demande, l'importation des modèles du showrrom"));
                sb.AppendLine("</p>");
                sb.AppendLine(LoadResources.LoadPack.Translate("La tâche a renvoyé les erreurs visible dans le journal suivant :"));
                sb.AppendLine("</p>");
                sb.AppendLine("<code>");
                sb.AppendLine(outArgs.Message.Replace("\n", "<br/>"));
                sb.AppendLine("</code>");
                sb.AppendLine("<p>");
                sb.AppendLine(TemplateObjet.API.SUlogInfo.GetLien(ctx.Logs));
                sb.AppendLine("</p>");
                sb.AppendLine();

                UMessage m = new UMessage();
                var filtered = new System.Collections.Generic.List<string>();
                // Each value returned for the programming-error alert is turned into a profile,
                // and that profile's name becomes a recipient.
                foreach (var s in MetierMsg.GetProfilsForSystemAlert(ctx, TypeInfoSyst.ErreursProgrammations, new System.Collections.Generic.List<string>()))
                {
                    filtered.Add(ctx.UserParams.SystemCache.Profils.GetByNo(s).Nom);
                }
                m.AddRecipients(filtered.ToArray());

                m.BigBody = sb.ToString();
                m.Subject = LoadResources.LoadPack.StringFormat("Tâche «Importation TmpModele» finie !");
                m.SmallBody = string.Format("Bjr, la tâche automatisée 'Importation TmpModele' ne s'est pas exécutée correctement et a renvoyé des erreurs !");
                if(outArgs.Attachments != null)
                {
                    foreach (RepGestionBase.Utilitaire.IMessage.UMessageAttachment attachment in outArgs.Attachments)
                    {
                        m.AddAttachment(attachment, "");
                    }
                }

                m.SendNow(ctx, "Tâches automatisées");
            }

            return test;

        }
    }
}
