namespace Mitano.Model
{
	public interface IEncryptionProvider
	{
		/// <summary>
		/// Use the current provider to Encrypt the returned password
		/// </summary>
		string Encrypt(string Text);

		/// <summary>
		/// Decrypt the returned text by the supplied encryption provider
		/// </summary>
		string Decrypt(string Text);
	}
}
