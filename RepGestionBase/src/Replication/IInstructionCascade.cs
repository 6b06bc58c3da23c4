namespace RepGestionBase.Replication {
	public interface IInstructionCascade {
		/// <summary>
		/// Appel obligatoire ! 
		/// Informe à n'importe quel moment (peut être ré-appelé) que le traitement en cours ne prend plus en compte les résultats des cascades (elles sont donc inutiles et surchargent donc le réplicateur, on arrête ici !)
		/// </summary>
		void StopCascade();

		/// <summary>
		/// Effectue une cascade pour réplication, retourne TRUE si une cascade a réussi
		/// </summary>
		/// <returns></returns>
		bool DoCascade();

		void SetReplicateurInstruction();
		Instruction GetInstruction();
	}
}
