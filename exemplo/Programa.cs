// Does the host integrator's part from the command line: creates the plug-in, hands it standard
// ABRASF 2.04 requests read from XML files and prints what it returns.
using nfsetipos;
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace exemplo
{
    public static class Programa
    {
        /// <summary>
        /// Usage text, printed on standard error whenever an argument is missing, a file does not
        /// exist or the operation name is not recognised.
        /// </summary>
        private const string USO = "uso: exemplo.exe Versao | RetornaURLs | ConsultarLoteRps|ConsultarNfseRps|EnviarLoteRpsSincrono arquivo.xml url | ConsultarNfse url | ConverteEnviarLoteRpsEnvio|ConverteCancelarNfseEnvio|ConverteConsultarNfseRpsResposta arquivo.xml | DBSellerService OPERACAO arquivo.xml url";

        /// <summary>
        /// Thrown by Arg, Arquivo and Executa to mean "bad command line". Main catches only this
        /// type, so any other exception, such as an XML file that does not deserialize, leaves Main
        /// unhandled.
        /// </summary>
        private class Uso : Exception
        {
        }

        /// <summary>
        /// Prints the reply and returns 0 on success. On a Uso it prints the usage text and returns
        /// 1.
        /// </summary>
        public static int Main(string[] args)
        {
            try
            {
                Console.WriteLine(Executa(args));
                return 0;
            }
            catch (Uso)
            {
                Console.Error.WriteLine(USO);
                return 1;
            }
        }

        /// <summary>
        /// Chooses the operation from the first argument. An empty argument list becomes "", which
        /// matches no case and ends in Uso.
        /// </summary>
        private static string Executa(string[] a)
        {
            // The Converte... calls below go through the concrete plug-in. The service operations
            // go through IPluginSolucao.
            plugins.plugin_dbseller_sdolivramento_v204 plugin = new plugins.plugin_dbseller_sdolivramento_v204();
            nfsecomum.IPluginSolucao solucao = plugin;
            string resposta = null;
            switch (a.Length > 0 ? a[0] : "")
            {
                case "Versao":
                    solucao.Versao(ref resposta);
                    return resposta;
                case "RetornaURLs":
                    string homologacao = null;
                    solucao.RetornaURLs(ref resposta, ref homologacao);
                    return resposta + Environment.NewLine + homologacao;
                case "ConsultarLoteRps":
                    // The certificate is null. The request comes from the file in the second
                    // argument and the URL from the third.
                    solucao.BeltaroConsultarLoteRps(new BeltaroConsultarLoteRpsEnvio { ConsultarLoteRpsEnvio = Le<ConsultarLoteRpsEnvio>(a, 1) }, Arg(a, 2), null, ref resposta);
                    return resposta;
                case "ConsultarNfseRps":
                    solucao.BeltaroConsultarNfseRps(new BeltaroConsultarNfseRpsEnvio { ConsultarNfseRpsEnvio = Le<ConsultarNfseRpsEnvio>(a, 1) }, Arg(a, 2), null, ref resposta);
                    return resposta;
                case "EnviarLoteRpsSincrono":
                    // Passes 1 for tentativas and 0 for intervalo.
                    solucao.BeltaroEnviarLoteRpsSincrono(new BeltaroEnviarLoteRpsEnvio { EnviarLoteRpsEnvio = Le<EnviarLoteRpsEnvio>(a, 1) }, Arg(a, 2), null, 1, 0, ref resposta);
                    return resposta;
                case "ConsultarNfse":
                    // Sends an empty wrapper, so the only argument after the operation name is the
                    // URL.
                    solucao.BeltaroConsultarNfse(new BeltaroConsultarNfseEnvio(), Arg(a, 1), null, ref resposta);
                    return resposta;
                case "ConverteEnviarLoteRpsEnvio":
                    return Serializa(plugin.ConverteEnviarLoteRpsEnvio(new BeltaroEnviarLoteRpsEnvio { EnviarLoteRpsEnvio = Le<EnviarLoteRpsEnvio>(a, 1) }));
                case "ConverteCancelarNfseEnvio":
                    return Serializa(plugin.ConverteCancelarNfseEnvio(new BeltaroCancelarNfseEnvio { CancelarNfseEnvio = Le<CancelarNfseEnvio>(a, 1) }));
                case "ConverteConsultarNfseRpsResposta":
                    return Serializa(plugin.ConverteConsultarNfseRpsResposta(Le<nfse_dbseller.ConsultarNfseRpsResposta>(a, 1)));
                case "DBSellerService":
                    // Posts the file's text unchanged to the service at the given URL, without the
                    // plug-in. The expected order is operation name, file, URL.
                    proxy.DBSellerService servico = new proxy.DBSellerService();
                    servico.Url = Arg(a, 3);
                    string xml = File.ReadAllText(Arquivo(a, 2));
                    // Reading a[1] without a check is fine, because Arg(a, 3) has already thrown
                    // Uso unless there are at least four arguments. An unknown name reaches the
                    // break and then Uso.
                    switch (a[1])
                    {
                        case "RecepcionarLoteRps": return servico.RecepcionarLoteRps(xml);
                        case "ConsultarSituacaoLoteRps": return servico.ConsultarSituacaoLoteRps(xml);
                        case "ConsultarNfsePorRps": return servico.ConsultarNfsePorRps(xml);
                        case "ConsultarLoteRps": return servico.ConsultarLoteRps(xml);
                        case "CancelarNfse": return servico.CancelarNfse(xml);
                        case "ConsultarNfse": return servico.ConsultarNfse(xml);
                    }
                    break;
            }
            throw new Uso();
        }

        /// <summary>
        /// Returns argument i, or throws Uso if it is absent. For example, with a.Length 2 and i 2
        /// it throws.
        /// </summary>
        private static string Arg(string[] a, int i)
        {
            if (a.Length <= i)
                throw new Uso();
            return a[i];
        }

        /// <summary>
        /// Returns argument i only if it names an existing file, so a wrong path shows the usage
        /// text instead of an IO exception.
        /// </summary>
        private static string Arquivo(string[] a, int i)
        {
            if (!File.Exists(Arg(a, i)))
                throw new Uso();
            return a[i];
        }

        /// <summary>
        /// The XmlRoot attribute of T fixes the root element and namespace the file must have. A
        /// mismatch throws InvalidOperationException, which is not caught.
        /// </summary>
        private static T Le<T>(string[] a, int i)
        {
            using (StreamReader leitor = new StreamReader(Arquivo(a, i)))
                return (T)new XmlSerializer(typeof(T)).Deserialize(leitor);
        }

        // As the plug-in serializes what it sends.
        private static string Serializa(object objeto)
        {
            MemoryStream stream = new MemoryStream();
            new XmlSerializer(objeto.GetType()).Serialize(stream, objeto);
            // ToArray returns only the bytes that were written, not the stream's spare buffer
            // capacity.
            return Encoding.UTF8.GetString(stream.ToArray());
        }
    }
}
