/*
 * Schéma de réplication exporté en XML : les services de réplication (avec leurs tâches
 * planifiées et leurs jetons), les sociétés, magasins et groupes de magasins, les profils et
 * leurs groupes, les valeurs de paramètres et les monnaies ; et, pour l'import, les parties à
 * traiter et les profils et services absents à supprimer.
 */
using System.IO;
using System.Text;
using TemplateObjet;

namespace RepClient.Utilitaires.ExpSchema
{
    public class ExportSchema : SerializableXml<ExportSchema>
    {
        public ExpSchemaRep[] Services = new ExpSchemaRep[0];

        public ExpSchemaSociete[] Societes = new ExpSchemaSociete[0];

        public ExpSchemaMagasin[] Magasins = new ExpSchemaMagasin[0];

        public ExpSchemaGroupeMagasins[] GroupesMagasins = new ExpSchemaGroupeMagasins[0];

        public ExpSchemaProfil[] Profils = new ExpSchemaProfil[0];

        public ExpSchemaGroupeProfils[] GroupeProfil = new ExpSchemaGroupeProfils[0];

        public ExpSchemaGroupeProfilsComposition[] GroupeProfilsCompositions = new ExpSchemaGroupeProfilsComposition[0];

        public ExpSchemaParamBase[] ParamsBase = new ExpSchemaParamBase[0];

        public ExpSchemaParamMagasin[] ParamsMagasin = new ExpSchemaParamMagasin[0];

        public ExpSchemaParamMagasinProfil[] ParamsMagasinProfil = new ExpSchemaParamMagasinProfil[0];

        public ExpSchemaParamProfil[] ParamsProfil = new ExpSchemaParamProfil[0];

        public ExpSchemaSequencePhoto[] SequencesPhoto = new ExpSchemaSequencePhoto[0];

        public ExpSchemaMonnaie[] Monnaies = new ExpSchemaMonnaie[0];

        /// <summary>
        /// Parties que l'import traite.
        /// </summary>
        public bool traiterMagasins;

        public bool traiterProfils;

        public bool traiterServices;

        /// <summary>
        /// L'import supprime les profils et services absents du schéma.
        /// </summary>
        public bool DelProfils;

        public bool DelServices;

        public void SaveToXmlFile(string Fichier)
        {
            File.WriteAllText(Fichier, ToXml(), Encoding.UTF8);
        }

        public static ExportSchema LoadFromXmlFile(string Fichier)
        {
            return LoadFromXML(File.ReadAllText(Fichier, Encoding.UTF8));
        }
    }
}
