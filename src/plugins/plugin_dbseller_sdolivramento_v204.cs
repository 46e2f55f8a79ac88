/*
 * Adapts the integrator's common NFS-e request and response objects to the DBSeller web service at
 * the addresses below, for the two query operations it actually sends. Each of those queries
 * converts the incoming Beltaro envelope into an nfse_dbseller object, serializes it with
 * XmlSerializer, and wraps the text in a SOAP envelope through Transmite. formataResposta then
 * strips the SOAP and DBSeller wrapping and the cleaned reply is parsed. A ListaMensagemRetorno
 * element sends it through formataRespostaErro; otherwise it goes to
 * Funcoes.FunGenericas.MontaCompNfse, and either result is wrapped in an ABRASF-namespaced
 * response root. The remaining Converte methods map between the two type families field by field,
 * and the lot-send and generic-query entry points only return a not-implemented message.
 */
using nfse_dbseller;
using nfsetipos;
using System;
using System.Text;
using System.Net;
using System.Xml.Serialization;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Net.Security;

namespace plugins
{
    /// <summary>
    /// Implements nfsecomum.IPluginSolucao; every public Beltaro entry point hands its result back
    /// through the ref resposta string rather than a return value.
    /// </summary>
    public class plugin_dbseller_sdolivramento_v204 : nfsecomum.IPluginSolucao
    {
        /// <summary>
        /// Value handed out by Versao; VERSAO below is appended to the log line each Beltaro entry
        /// point writes on entry, so every log entry shows which plugin revision ran.
        /// </summary>
        private const string VERSAONOVA = "4";
        private const string VERSAO = "v4 10/01/2025";
        private const string NAMESPACE = "";
        private const string CABECALHO = "<cabecalho versao=\"2.04\"><versaoDados>2.04</versaoDados></cabecalho>";
        private string protocolo;
        /// <summary>
        /// Overwrites whatever the caller passed in with VERSAONOVA.
        /// </summary>
        public void Versao(ref string versao)
        {
            versao = VERSAONOVA;
        }

        /// <summary>
        /// Both addresses are plain http, so when Transmite is given either of them it does not
        /// attach the client certificate, which it only does for https URLs.
        /// </summary>
        public void RetornaURLs(ref string producao, ref string homologacao)
        {
            producao = "http://nfe.sdolivramento.com.br/webservice/index/producao?wsdl";
            homologacao = "http://hom.nfe.sdolivramento.com.br/webservice/index/homologacao?wsdl";
        }

        static private RemoteCertificateValidationCallback validacaoCertificado;
        /// <summary>
        /// Accepts a server certificate only when the TLS handshake reported no policy errors,
        /// logging the certificate's name first; certificate must be non-null because GetName is
        /// called on it.
        /// </summary>
        private static bool ValidaCertificado(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            nfsecomum.Log.WriteLine("Validando certificado: " + certificate.GetName());
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Converts and sends nothing: every parameter, including the retry count and interval, is
        /// ignored and resposta is set to the text nfsecomum.Rotinas.OperacaoNaoImplementada builds
        /// for the operation name.
        /// </summary>
        public void BeltaroEnviarLoteRpsSincrono(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, int tentativas, int intervalo, ref string resposta)
        {
            nfsecomum.Log.WriteLine("plugin_dbseller_sdolivramento_v204 BeltaroEnviarLoteRpsSincrono " + VERSAO);
            resposta = nfsecomum.Rotinas.OperacaoNaoImplementada("RecepcionarLoteRpsSincrono");
        }

        /// <summary>
        /// Queries a previously sent lot by protocol. Exceptions from conversion, serialization,
        /// the request parse and Transmite happen before the try block and reach the caller; only
        /// failures while cleaning, parsing or rebuilding the reply are turned into the fixed E99
        /// response.
        /// </summary>
        public void BeltaroConsultarLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            nfsecomum.Log.WriteLine("plugin_dbseller_sdolivramento_v204 BeltaroConsultarLoteRps " + VERSAO);
            nfse_dbseller.ConsultarLoteRpsEnvio consultarLoteRpsEnvio = ConverteConsultarLoteRpsEnvio(envio);

            // The 512000-byte figure is only the starting capacity and MemoryStream grows past it.
            // After serializing, the position is rewound so the whole stream can be read back into
            // one byte array and decoded as UTF-8.
            Stream stream = new MemoryStream(512000);
            XmlSerializer serializer = new XmlSerializer(typeof(nfse_dbseller.ConsultarLoteRpsEnvio));
            serializer.Serialize(stream, consultarLoteRpsEnvio);
            stream.Seek(0, SeekOrigin.Begin);
            byte[] bt = new byte[stream.Length];
            stream.Read(bt, 0, (int)stream.Length);
            string xml = Encoding.UTF8.GetString(bt);

            nfsecomum.Log.WriteLine("ENVIO convertido\r\n" + xml);
            XmlDocument doc = new XmlDocument();
            // The parsed document is not used afterwards; loading it makes malformed request XML
            // throw XmlException here, before anything is sent.
            doc.LoadXml(xml);

            // The operation name becomes the element inside the SOAP body that carries the
            // request; see Transmite.
            resposta = Transmite(url, certificado, "ConsultarLoteRps", xml);

            nfsecomum.Log.WriteLine("Reposta \n" + resposta);
            try
            {
                XmlDocument docresp = new XmlDocument();
                // With no resolver, DTD and external entity references in the reply are not
                // fetched while it is loaded.
                docresp.XmlResolver = null;

                // Strips the SOAP envelope and DBSeller wrappers and unescapes the embedded XML,
                // so the reply's real content is what gets parsed next.
                resposta = formataResposta(resposta);

                docresp.LoadXml(resposta);
                // The "*" namespace matches the local name in any namespace. Because
                // formataResposta removes the exact text <ListaMensagemRetorno/>, an empty
                // self-closed list does not count as an error here.
                XmlNodeList lista_nodosErro = docresp.GetElementsByTagName("ListaMensagemRetorno", "*");

                if ((lista_nodosErro != null) && (lista_nodosErro.Count > 0))
                {
                    // formataRespostaErro merges every message into one MensagemRetorno; the root
                    // added on the next line puts it in the ABRASF namespace.
                    resposta = formataRespostaErro(docresp);
                    resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" + resposta + "</ConsultarLoteRpsResposta>";
                    nfsecomum.Log.WriteLine("lista erro - " + lista_nodosErro);
                }
                else
                {

                    // Empty Serie elements are given the literal value xx before the reply is
                    // passed on to MontaCompNfse.
                    resposta = resposta.Replace("<Serie/>", "<Serie>xx</Serie>");
                    // formataResposta removed the server's own <Situacao>4</Situacao>, so a fixed
                    // 4 is put back here ahead of the list. The provider's CpfCnpj item from the
                    // original request is passed along with the cleaned reply, and MontaCompNfse's
                    // output is placed inside ListaNfse.
                    resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>4</Situacao><ListaNfse>" + Funcoes.FunGenericas.MontaCompNfse(resposta, envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item) + "</ListaNfse></ConsultarLoteRpsResposta>";

                }
                nfsecomum.Log.WriteLine("RESPOSTA Convertida \r\n" + resposta);
            }
            catch
            {

                // The exception detail is discarded; resposta becomes a fixed E99 message shaped
                // like a server-reported error in the same response root.
                nfsecomum.Log.WriteLine("Nota com erro 2: catch");
                resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin_dbseller_sdolivramento</Mensagem><Correcao>Verficiar Log do integrador para identificar erro.</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarLoteRpsResposta>";
            }
        }

        /// <summary>
        /// Queries one invoice by its RPS identification (number, series, type). It follows the
        /// same convert, send and rebuild sequence as BeltaroConsultarLoteRps, but tidies the
        /// request XML before sending.
        /// </summary>
        public void BeltaroConsultarNfseRps(BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            nfsecomum.Log.WriteLine("plugin_dbseller_sdolivramento_v204 BeltaroConsultarNfseRps " + VERSAO);

            nfse_dbseller.ConsultarNfseRpsEnvio consultarNfseRpsEnvio = ConverteConsultarNfseRpsEnvio(envio);

            // Same serialize-and-read-back sequence as the lot query; 512000 is only the stream's
            // starting size.
            Stream stream = new MemoryStream(512000);
            XmlSerializer serializer = new XmlSerializer(typeof(nfse_dbseller.ConsultarNfseRpsEnvio));
            serializer.Serialize(stream, consultarNfseRpsEnvio);
            stream.Seek(0, SeekOrigin.Begin);
            byte[] bt = new byte[stream.Length];
            stream.Read(bt, 0, (int)stream.Length);
            string xml = Encoding.UTF8.GetString(bt);
            xml = xml.Replace(" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http:/www.abrasf.org.br/nfse.xsd\"", "");
            // Index 19 is just past the 19 characters of <?xml version="1.0" (5 for <?xml, 1
            // space, 8 for version=, 5 for "1.0"), so when the text starts with the serializer's
            // declaration the encoding attribute lands inside it. Any text before the declaration
            // would shift where it lands.
            xml = xml.Insert(19, " encoding=\"UTF-8\"");

            nfsecomum.Log.WriteLine("ENVIO convertido\r\n" + xml);
            XmlDocument doc = new XmlDocument();
            // As in the lot query, this parse only makes malformed request XML throw before
            // transmission.
            doc.LoadXml(xml);

            // The SOAP operation name here is ConsultarNfsePorRps, which matches the
            // ConsultarNfsePorRpsResponse wrapper that formataResposta removes from the reply.
            string respTransmit = Transmite(url, certificado, "ConsultarNfsePorRps", xml);

            // The reply is kept in a local, so resposta is only written once the rebuild succeeds
            // or the catch runs; an exception from Transmite leaves the caller's resposta
            // untouched.
            nfsecomum.Log.WriteLine("RESPOSTA\r\n" + respTransmit);



            try
            {
                XmlDocument docresp = new XmlDocument();
                docresp.XmlResolver = null;

                respTransmit = formataResposta(respTransmit);

                docresp.LoadXml(respTransmit);
                // Same error test as the lot query: any ListaMensagemRetorno element, in any
                // namespace, left after cleaning.
                XmlNodeList lista_nodosErro = docresp.GetElementsByTagName("ListaMensagemRetorno", "*");

                if ((lista_nodosErro != null) && (lista_nodosErro.Count > 0))
                {
                    respTransmit = formataRespostaErro(docresp);
                    respTransmit = "<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" + respTransmit + "</ConsultarNfseRpsResposta>";
                    nfsecomum.Log.WriteLine("lista erro - " + lista_nodosErro);
                }
                else
                {
                    respTransmit = respTransmit.Replace("<Serie/>", "<Serie>xx</Serie>");
                    // Unlike the lot query, no Situacao or ListaNfse wrapper is added;
                    // MontaCompNfse's output sits directly under ConsultarNfseRpsResposta.
                    respTransmit = "<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" + Funcoes.FunGenericas.MontaCompNfse(respTransmit, envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item) + "</ConsultarNfseRpsResposta>";

                }
                resposta = respTransmit;


                nfsecomum.Log.WriteLine("RESPOSTA Convertida \r\n" + resposta);
            }
            catch
            {
                // Fixed fallback for any exception raised while cleaning, parsing or rebuilding
                // the reply; the exception detail is not kept.
                nfsecomum.Log.WriteLine("Nota com erro 2: catch");
                resposta = "<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin_dbseller_sdolivramento</Mensagem><Correcao>Verficiar Log do integrador para identificar erro.</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarNfseRpsResposta>";
            }
        }

        /// <summary>
        /// Not supported: resposta becomes the not-implemented text for ConsultarNfse, and the
        /// request is never converted or sent.
        /// </summary>
        public void BeltaroConsultarNfse(BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            nfsecomum.Log.WriteLine("plugin_dbseller_sdolivramento_v204 BeltaroConsultarNfse " + VERSAO);
            resposta = nfsecomum.Rotinas.OperacaoNaoImplementada("ConsultarNfse");
        }

        /// <summary>
        /// Builds a DBSeller lot from the common lot, one tcRps per entry. The loop runs
        /// QuantidadeRps times and indexes the source ListaRps directly, so the source list needs
        /// at least that many entries or an IndexOutOfRangeException is thrown. The lot's CpfCnpj
        /// item goes into the Cnpj field whatever its choice type.
        /// </summary>
        public nfse_dbseller.EnviarLoteRpsEnvio ConverteEnviarLoteRpsEnvio(BeltaroEnviarLoteRpsEnvio orig)
        {
            nfse_dbseller.EnviarLoteRpsEnvio dest = new nfse_dbseller.EnviarLoteRpsEnvio();

            dest.LoteRps = new nfse_dbseller.tcLoteRps();
            dest.LoteRps.Id = orig.EnviarLoteRpsEnvio.LoteRps.Id;
            dest.LoteRps.NumeroLote = orig.EnviarLoteRpsEnvio.LoteRps.NumeroLote;
            dest.LoteRps.Cnpj = orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item;
            dest.LoteRps.InscricaoMunicipal = orig.EnviarLoteRpsEnvio.LoteRps.InscricaoMunicipal;
            dest.LoteRps.QuantidadeRps = orig.EnviarLoteRpsEnvio.LoteRps.QuantidadeRps;
            dest.LoteRps.ListaRps = new nfse_dbseller.tcRps[dest.LoteRps.QuantidadeRps];
            for (int i = 0; i < dest.LoteRps.QuantidadeRps; i++)
            {

                dest.LoteRps.ListaRps[i] = new nfse_dbseller.tcRps();
                dest.LoteRps.ListaRps[i].InfRps = new nfse_dbseller.tcInfRps();

                nfsetipos.tcInfRps orig_InfRps = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.Rps;
                nfsetipos.tcInfDeclaracaoPrestacaoServico orig_InfDeclaracaoPrestacaoServico = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico;
                nfse_dbseller.tcInfRps dest_InfRps = dest.LoteRps.ListaRps[i].InfRps;
                dest_InfRps.Servico = new nfse_dbseller.tcDadosServico();

                nfsetipos.tcDadosServico orig_Servico = orig_InfDeclaracaoPrestacaoServico.Servico;
                nfse_dbseller.tcDadosServico dest_Servico = dest_InfRps.Servico;

                dest_InfRps.Id = orig_InfRps.Id;
                dest_InfRps.IdentificacaoRps = new nfse_dbseller.tcIdentificacaoRps();
                dest_InfRps.IdentificacaoRps.Numero = orig_InfRps.IdentificacaoRps.Numero;
                dest_InfRps.IdentificacaoRps.Serie = orig_InfRps.IdentificacaoRps.Serie;
                dest_InfRps.IdentificacaoRps.Tipo = orig_InfRps.IdentificacaoRps.Tipo;
                dest_InfRps.DataEmissao = orig_InfRps.DataEmissao;

                // Maps the common ExigibilidadeISS to DBSeller's NaturezaOperacao: 1 and 4 give 1,
                // 2 and 3 give 3, and 5, 6 and 7 give 4, 5 and 6. Any other value matches no case
                // and leaves NaturezaOperacao as the new object had it. ConverteNfse maps back
                // differently, so ExigibilidadeISS 4 comes back as 1 and 2 comes back as 3.
                switch (orig_Servico.ExigibilidadeISS)
                {
                    case 1:
                    case 4:
                        dest_InfRps.NaturezaOperacao = 1;
                        break;
                    case 2:
                    case 3:
                        dest_InfRps.NaturezaOperacao = 3;
                        break;
                    case 5:
                        dest_InfRps.NaturezaOperacao = 4;
                        break;
                    case 6:
                        dest_InfRps.NaturezaOperacao = 5;
                        break;
                    case 7:
                        dest_InfRps.NaturezaOperacao = 6;
                        break;
                }

                dest_InfRps.RegimeEspecialTributacaoSpecified = orig_InfDeclaracaoPrestacaoServico.RegimeEspecialTributacaoSpecified;
                dest_InfRps.RegimeEspecialTributacao = orig_InfDeclaracaoPrestacaoServico.RegimeEspecialTributacao;

                dest_InfRps.OptanteSimplesNacional = orig_InfDeclaracaoPrestacaoServico.OptanteSimplesNacional;
                // The common IncentivoFiscal value is written to DBSeller's IncentivadorCultural
                // field; ConverteNfse copies it back the other way.
                dest_InfRps.IncentivadorCultural = orig_InfDeclaracaoPrestacaoServico.IncentivoFiscal;
                dest_InfRps.Status = orig_InfRps.Status;
                // RpsSubstituido is only created when the source has one, so a null source leaves
                // it null and XmlSerializer leaves it out of the request.
                if (orig_InfRps.RpsSubstituido != null)
                {
                    dest_InfRps.RpsSubstituido = new nfse_dbseller.tcIdentificacaoRps();
                    dest_InfRps.RpsSubstituido.Numero = orig_InfRps.RpsSubstituido.Numero;
                    dest_InfRps.RpsSubstituido.Serie = orig_InfRps.RpsSubstituido.Serie;
                    dest_InfRps.RpsSubstituido.Tipo = orig_InfRps.RpsSubstituido.Tipo;
                }

                dest_Servico.Valores = new nfse_dbseller.tcValores();

                nfse_dbseller.tcValores dest_Valores = dest_Servico.Valores;
                nfsetipos.tcValoresDeclaracaoServico orig_Valores = orig_Servico.Valores;

                dest_Valores.ValorServicos = orig_Valores.ValorServicos;
                dest_Valores.ValorDeducoes = orig_Valores.ValorDeducoes;
                dest_Valores.ValorDeducoesSpecified = orig_Valores.ValorDeducoesSpecified;
                dest_Valores.ValorPis = orig_Valores.ValorPis;
                dest_Valores.ValorPisSpecified = orig_Valores.ValorPisSpecified;
                dest_Valores.ValorCofins = orig_Valores.ValorCofins;
                dest_Valores.ValorCofinsSpecified = orig_Valores.ValorCofinsSpecified;
                dest_Valores.ValorInss = orig_Valores.ValorInss;
                dest_Valores.ValorInssSpecified = orig_Valores.ValorInssSpecified;
                dest_Valores.ValorIr = orig_Valores.ValorIr;
                dest_Valores.ValorIrSpecified = orig_Valores.ValorIrSpecified;
                dest_Valores.ValorCsll = orig_Valores.ValorCsll;
                dest_Valores.ValorCsllSpecified = orig_Valores.ValorCsllSpecified;
                // IssRetido sits on the service in the common type but on the values in DBSeller's
                // type.
                dest_Servico.Valores.IssRetido = orig_Servico.IssRetido;
                // ValorIss has to be copied before the retained-ISS branch below, which reads it
                // back from dest_Valores.
                dest_Valores.ValorIss = orig_Valores.ValorIss;
                dest_Valores.ValorIssSpecified = orig_Valores.ValorIssSpecified;
                dest_Valores.OutrasRetencoes = orig_Valores.OutrasRetencoes;
                dest_Valores.OutrasRetencoesSpecified = orig_Valores.OutrasRetencoesSpecified;
                // The calculation base is always sent: service value minus deductions and
                // unconditional discount, each only when flagged. Example: 1000.00 with deductions
                // 100.00 and discount 50.00, both flagged, gives 850.00; with neither flagged it
                // stays 1000.00.
                dest_Valores.BaseCalculoSpecified = true;
                dest_Valores.BaseCalculo = orig_Valores.ValorServicos;
                if (orig_Valores.ValorDeducoesSpecified)
                    dest_Valores.BaseCalculo -= orig_Valores.ValorDeducoes;
                if (orig_Valores.DescontoIncondicionadoSpecified)
                    dest_Valores.BaseCalculo -= orig_Valores.DescontoIncondicionado;
                // The common rate is a percentage and DBSeller's a fraction, so 5 becomes 0.05.
                // The Specified flag is copied as it is, so an unflagged rate is still divided but
                // not sent.
                dest_Valores.Aliquota = orig_Valores.Aliquota / 100M;
                dest_Valores.AliquotaSpecified = orig_Valores.AliquotaSpecified;

                // When IssRetido is 1 the retained ISS equals ValorIss, even if ValorIssSpecified
                // is false; any other value sends no retained ISS and uses 0 in the net value
                // below.
                if (orig_Servico.IssRetido == 1)
                {
                    dest_Valores.ValorIssRetidoSpecified = true;
                    dest_Valores.ValorIssRetido = dest_Valores.ValorIss;
                }
                else
                {
                    dest_Valores.ValorIssRetidoSpecified = false;
                    dest_Valores.ValorIssRetido = 0.0M;
                }

                // Net value is the service value minus retained ISS and each flagged federal
                // retention, other retentions and both discounts. Example: 1000.00 with retained
                // ISS 50.00 and PIS 6.50 flagged gives 943.50.
                dest_Valores.ValorLiquidoNfseSpecified = true;
                dest_Valores.ValorLiquidoNfse = orig_Valores.ValorServicos - dest_Valores.ValorIssRetido;
                if (orig_Valores.ValorPisSpecified)
                    dest_Valores.ValorLiquidoNfse -= orig_Valores.ValorPis;
                if (orig_Valores.ValorCofinsSpecified)
                    dest_Valores.ValorLiquidoNfse -= orig_Valores.ValorCofins;
                if (orig_Valores.ValorInssSpecified)
                    dest_Valores.ValorLiquidoNfse -= orig_Valores.ValorInss;
                if (orig_Valores.ValorIrSpecified)
                    dest_Valores.ValorLiquidoNfse -= orig_Valores.ValorIr;
                if (orig_Valores.ValorCsllSpecified)
                    dest_Valores.ValorLiquidoNfse -= orig_Valores.ValorCsll;
                if (orig_Valores.OutrasRetencoesSpecified)
                    dest_Valores.ValorLiquidoNfse -= orig_Valores.OutrasRetencoes;
                if (orig_Valores.DescontoIncondicionadoSpecified)
                    dest_Valores.ValorLiquidoNfse -= orig_Valores.DescontoIncondicionado;
                if (orig_Valores.DescontoCondicionadoSpecified)
                    dest_Valores.ValorLiquidoNfse -= orig_Valores.DescontoCondicionado;
                // The discounts are copied after the net-value calculation, which read them from
                // the source rather than from dest_Valores.
                dest_Valores.DescontoCondicionado = orig_Valores.DescontoCondicionado;
                dest_Valores.DescontoCondicionadoSpecified = orig_Valores.DescontoCondicionadoSpecified;
                dest_Valores.DescontoIncondicionado = orig_Valores.DescontoIncondicionado;
                dest_Valores.DescontoIncondicionadoSpecified = orig_Valores.DescontoIncondicionadoSpecified;

                dest_Servico.ItemListaServico = orig_Servico.ItemListaServico;
                dest_Servico.CodigoCnaeSpecified = orig_Servico.CodigoCnaeSpecified;
                dest_Servico.CodigoCnae = orig_Servico.CodigoCnae;
                dest_Servico.CodigoTributacaoMunicipio = orig_Servico.CodigoTributacaoMunicipio;
                dest_Servico.Discriminacao = orig_Servico.Discriminacao;
                dest_Servico.CodigoMunicipio = orig_Servico.CodigoMunicipio;

                // The provider's CpfCnpj item is placed in the Cnpj field whether it holds a CPF
                // or a CNPJ.
                dest_InfRps.Prestador = new nfse_dbseller.tcIdentificacaoPrestador();
                dest_InfRps.Prestador.Cnpj = orig_InfDeclaracaoPrestacaoServico.Prestador.CpfCnpj.Item;
                dest_InfRps.Prestador.InscricaoMunicipal = orig_InfDeclaracaoPrestacaoServico.Prestador.InscricaoMunicipal;

                // Tomador is created even when the source has none, so a source without a taker
                // still yields an empty Tomador object.
                dest_InfRps.Tomador = new nfse_dbseller.tcDadosTomador();
                nfse_dbseller.tcDadosTomador dest_Tomador = dest_InfRps.Tomador;
                nfsetipos.tcDadosTomador orig_Tomador = orig_InfDeclaracaoPrestacaoServico.Tomador;

                if (orig_Tomador != null)
                {
                    if (orig_Tomador.IdentificacaoTomador != null)
                    {
                        dest_Tomador.IdentificacaoTomador = new nfse_dbseller.tcIdentificacaoTomador();
                        if (orig_Tomador.IdentificacaoTomador.CpfCnpj != null)
                        {
                            dest_Tomador.IdentificacaoTomador.CpfCnpj = new nfse_dbseller.tcCpfCnpj();
                            // Any source choice other than Cnpj is mapped to Cpf.
                            dest_Tomador.IdentificacaoTomador.CpfCnpj.ItemElementName = orig_Tomador.IdentificacaoTomador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj ? nfse_dbseller.ItemChoiceType1.Cnpj : nfse_dbseller.ItemChoiceType1.Cpf;
                            dest_Tomador.IdentificacaoTomador.CpfCnpj.Item = orig_Tomador.IdentificacaoTomador.CpfCnpj.Item;
                        }
                        dest_Tomador.IdentificacaoTomador.InscricaoMunicipal = orig_Tomador.IdentificacaoTomador.InscricaoMunicipal;
                    }
                    dest_Tomador.RazaoSocial = orig_Tomador.RazaoSocial;
                    if (orig_Tomador.Endereco != null)
                    {
                        dest_Tomador.Endereco = new nfse_dbseller.tcEndereco();
                        dest_Tomador.Endereco.Endereco = orig_Tomador.Endereco.Endereco;
                        dest_Tomador.Endereco.Numero = orig_Tomador.Endereco.Numero;
                        dest_Tomador.Endereco.Complemento = orig_Tomador.Endereco.Complemento;
                        dest_Tomador.Endereco.Bairro = orig_Tomador.Endereco.Bairro;
                        dest_Tomador.Endereco.CodigoMunicipioSpecified = orig_Tomador.Endereco.CodigoMunicipioSpecified;
                        dest_Tomador.Endereco.CodigoMunicipio = orig_Tomador.Endereco.CodigoMunicipio;
                        dest_Tomador.Endereco.Uf = orig_Tomador.Endereco.Uf;
                        // Cep is turned from text into an int and always flagged: "01234567"
                        // becomes 1234567, losing the leading zero; a null Cep becomes 0; text
                        // with a hyphen or other non-digits throws FormatException out of the
                        // conversion.
                        dest_Tomador.Endereco.CepSpecified = true;
                        dest_Tomador.Endereco.Cep = Convert.ToInt32(orig_Tomador.Endereco.Cep);
                    }
                    if (orig_Tomador.Contato != null)
                    {
                        dest_Tomador.Contato = new nfse_dbseller.tcContato();
                        dest_Tomador.Contato.Telefone = orig_Tomador.Contato.Telefone;
                        dest_Tomador.Contato.Email = orig_Tomador.Contato.Email;
                    }
                }

                // No intermediary is ever sent, whatever the source holds.
                dest_InfRps.IntermediarioServico = null;
            }

            return dest;
        }

        /// <summary>
        /// Carries only the provider's document number, municipal registration and lot protocol;
        /// the CpfCnpj item goes into Cnpj whatever its choice type.
        /// </summary>
        public nfse_dbseller.ConsultarLoteRpsEnvio ConverteConsultarLoteRpsEnvio(BeltaroConsultarLoteRpsEnvio orig)
        {
            nfse_dbseller.ConsultarLoteRpsEnvio dest = new nfse_dbseller.ConsultarLoteRpsEnvio();

            dest.Prestador = new nfse_dbseller.tcIdentificacaoPrestador();
            dest.Prestador.Cnpj = orig.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item;
            dest.Prestador.InscricaoMunicipal = orig.ConsultarLoteRpsEnvio.Prestador.InscricaoMunicipal;
            dest.Protocolo = orig.ConsultarLoteRpsEnvio.Protocolo;
            return dest;
        }

        /// <summary>
        /// RPS number, series and type are copied as they stand; the provider's CpfCnpj item goes
        /// into Cnpj whatever its choice type.
        /// </summary>
        public nfse_dbseller.ConsultarNfseRpsEnvio ConverteConsultarNfseRpsEnvio(BeltaroConsultarNfseRpsEnvio orig)
        {
            nfse_dbseller.ConsultarNfseRpsEnvio dest = new nfse_dbseller.ConsultarNfseRpsEnvio();

            dest.Prestador = new nfse_dbseller.tcIdentificacaoPrestador();
            dest.Prestador.Cnpj = orig.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item;
            dest.Prestador.InscricaoMunicipal = orig.ConsultarNfseRpsEnvio.Prestador.InscricaoMunicipal;
            dest.IdentificacaoRps = new nfse_dbseller.tcIdentificacaoRps();
            dest.IdentificacaoRps.Numero = orig.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero;
            dest.IdentificacaoRps.Serie = orig.ConsultarNfseRpsEnvio.IdentificacaoRps.Serie;
            dest.IdentificacaoRps.Tipo = orig.ConsultarNfseRpsEnvio.IdentificacaoRps.Tipo;
            return dest;
        }

        /// <summary>
        /// Converts a parsed DBSeller RPS-query reply back to the common type by testing the exact
        /// runtime type of Item: a message list or a single tcCompNfse. Any other type leaves
        /// dest.Item null, and orig.Item must not be null because GetType is called on it.
        /// </summary>
        public nfsetipos.ConsultarNfseRpsResposta ConverteConsultarNfseRpsResposta(nfse_dbseller.ConsultarNfseRpsResposta orig)
        {
            nfsetipos.ConsultarNfseRpsResposta dest = new nfsetipos.ConsultarNfseRpsResposta();
            if (orig.Item.GetType() == typeof(nfse_dbseller.ListaMensagemRetorno))
            {
                dest.Item = new nfsetipos.ListaMensagemRetorno();
                ConverteListaMensagemRetorno((nfse_dbseller.ListaMensagemRetorno)orig.Item, (nfsetipos.ListaMensagemRetorno)dest.Item);
            }
            if (orig.Item.GetType() == typeof(nfse_dbseller.tcCompNfse))
            {
                nfsetipos.tcCompNfse compNfse = new nfsetipos.tcCompNfse();
                compNfse.Nfse = new nfsetipos.tcNfse();
                compNfse.Nfse.InfNfse = new nfsetipos.tcInfNfse();

                nfse_dbseller.tcInfNfse orig_InfNfse = ((nfse_dbseller.tcCompNfse)orig.Item).Nfse.InfNfse;
                nfsetipos.tcInfNfse dest_InfNfse = compNfse.Nfse.InfNfse;
                ConverteNfse(orig_InfNfse, dest_InfNfse);
                dest.Item = compNfse;
            }
            return dest;
        }

        /// <summary>
        /// Builds the DBSeller cancellation request; the common CodigoCancelamento is turned into
        /// text with ToString, and the CpfCnpj item goes into Cnpj.
        /// </summary>
        public nfse_dbseller.CancelarNfseEnvio ConverteCancelarNfseEnvio(BeltaroCancelarNfseEnvio orig)
        {
            nfse_dbseller.CancelarNfseEnvio dest = new nfse_dbseller.CancelarNfseEnvio();

            dest.Pedido = new nfse_dbseller.tcPedidoCancelamento();
            dest.Pedido.InfPedidoCancelamento = new nfse_dbseller.tcInfPedidoCancelamento();
            dest.Pedido.InfPedidoCancelamento.Id = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.Id;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse = new nfse_dbseller.tcIdentificacaoNfse();
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Cnpj = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio;
            dest.Pedido.InfPedidoCancelamento.CodigoCancelamento = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.CodigoCancelamento.ToString();
            return dest;
        }

        /// <summary>
        /// A null or empty source list returns early and leaves dest.MensagemRetorno as it was;
        /// otherwise there is one entry per source message, with Codigo, Mensagem and Correcao.
        /// </summary>
        private void ConverteListaMensagemRetorno(nfse_dbseller.ListaMensagemRetorno orig, nfsetipos.ListaMensagemRetorno dest)
        {
            if ((orig.MensagemRetorno == null) || (orig.MensagemRetorno.Length == 0))
                return;
            dest.MensagemRetorno = new nfsetipos.tcMensagemRetorno[orig.MensagemRetorno.Length];
            for (int i = 0; i < orig.MensagemRetorno.Length; i++)
            {
                dest.MensagemRetorno[i] = new nfsetipos.tcMensagemRetorno();
                dest.MensagemRetorno[i].Codigo = orig.MensagemRetorno[i].Codigo;
                dest.MensagemRetorno[i].Mensagem = orig.MensagemRetorno[i].Mensagem;
                dest.MensagemRetorno[i].Correcao = orig.MensagemRetorno[i].Correcao;
            }
        }

        /// <summary>
        /// Works like ConverteListaMensagemRetorno for lot messages, but copies the RPS
        /// identification instead of Correcao; each source message needs a non-null
        /// IdentificacaoRps.
        /// </summary>
        private void ConverteListaMensagemRetornoLote(nfse_dbseller.ListaMensagemRetornoLote orig, nfsetipos.ListaMensagemRetornoLote dest)
        {
            if ((orig.MensagemRetorno == null) || (orig.MensagemRetorno.Length == 0))
                return;
            dest.MensagemRetorno = new nfsetipos.tcMensagemRetornoLote[orig.MensagemRetorno.Length];
            for (int i = 0; i < orig.MensagemRetorno.Length; i++)
            {
                dest.MensagemRetorno[i] = new nfsetipos.tcMensagemRetornoLote();
                dest.MensagemRetorno[i].IdentificacaoRps = new nfsetipos.tcIdentificacaoRps();
                dest.MensagemRetorno[i].IdentificacaoRps.Numero = orig.MensagemRetorno[i].IdentificacaoRps.Numero;
                dest.MensagemRetorno[i].IdentificacaoRps.Serie = orig.MensagemRetorno[i].IdentificacaoRps.Serie;
                dest.MensagemRetorno[i].IdentificacaoRps.Tipo = orig.MensagemRetorno[i].IdentificacaoRps.Tipo;
                dest.MensagemRetorno[i].Codigo = orig.MensagemRetorno[i].Codigo;
                dest.MensagemRetorno[i].Mensagem = orig.MensagemRetorno[i].Mensagem;
            }
        }

        /// <summary>
        /// Fills an existing common tcInfNfse from a DBSeller one. Only part of the data is
        /// carried: identification, provider address, generating body, RPS and service data, taker
        /// and intermediary. Amounts other than ValorServicos are left unflagged, and several
        /// fields are set to fixed values.
        /// </summary>
        private void ConverteNfse(nfse_dbseller.tcInfNfse nfseOrig, nfsetipos.tcInfNfse nfseDest)
        {
            nfseDest.Id = nfseOrig.Id;
            nfseDest.Numero = nfseOrig.Numero;
            nfseDest.CodigoVerificacao = nfseOrig.CodigoVerificacao;
            nfseDest.DataEmissao = nfseOrig.DataEmissao;
            nfseDest.NfseSubstituida = null;
            nfseDest.OutrasInformacoes = null;
            if (nfseOrig.Servico != null)
                if (nfseOrig.Servico.Valores != null)
                {
                    nfseDest.ValoresNfse = new nfsetipos.tcValoresNfse();
                    nfseDest.ValoresNfse.BaseCalculoSpecified = false;
                    nfseDest.ValoresNfse.AliquotaSpecified = false;
                    nfseDest.ValoresNfse.ValorIssSpecified = false;
                    // The net value starts from the service value; unlike the send side, retained
                    // ISS, other retentions and discounts are not subtracted. Example: 1000.00
                    // with PIS 6.50 and COFINS 30.00 flagged gives 963.50.
                    nfseDest.ValoresNfse.ValorLiquidoNfse = nfseOrig.Servico.Valores.ValorServicos;
                    // Each federal retention is subtracted when its Specified flag is set, as on
                    // the send side. The result therefore depends on those flags being set in the
                    // parsed reply.
                    nfseDest.ValoresNfse.ValorLiquidoNfse -= nfseOrig.Servico.Valores.ValorPisSpecified ? nfseOrig.Servico.Valores.ValorPis : 0.0M;
                    nfseDest.ValoresNfse.ValorLiquidoNfse -= nfseOrig.Servico.Valores.ValorCofinsSpecified ? nfseOrig.Servico.Valores.ValorCofins : 0.0M;
                    nfseDest.ValoresNfse.ValorLiquidoNfse -= nfseOrig.Servico.Valores.ValorInssSpecified ? nfseOrig.Servico.Valores.ValorInss : 0.0M;
                    nfseDest.ValoresNfse.ValorLiquidoNfse -= nfseOrig.Servico.Valores.ValorIrSpecified ? nfseOrig.Servico.Valores.ValorIr : 0.0M;
                    nfseDest.ValoresNfse.ValorLiquidoNfse -= nfseOrig.Servico.Valores.ValorCsllSpecified ? nfseOrig.Servico.Valores.ValorCsll : 0.0M;
                }
            nfseDest.ValorCreditoSpecified = false;
            if (nfseOrig.PrestadorServico != null)
                if (nfseOrig.PrestadorServico.Endereco != null)
                {
                    nfseDest.EnderecoPrestadorServico = new nfsetipos.tcEndereco();
                    nfseDest.EnderecoPrestadorServico.Endereco = nfseOrig.PrestadorServico.Endereco.Endereco;
                    nfseDest.EnderecoPrestadorServico.Numero = nfseOrig.PrestadorServico.Endereco.Numero;
                    nfseDest.EnderecoPrestadorServico.Complemento = nfseOrig.PrestadorServico.Endereco.Complemento;
                    nfseDest.EnderecoPrestadorServico.Bairro = nfseOrig.PrestadorServico.Endereco.Bairro;
                    nfseDest.EnderecoPrestadorServico.CodigoMunicipioSpecified = nfseOrig.PrestadorServico.Endereco.CodigoMunicipioSpecified;
                    nfseDest.EnderecoPrestadorServico.CodigoMunicipio = nfseOrig.PrestadorServico.Endereco.CodigoMunicipio;
                    nfseDest.EnderecoPrestadorServico.Uf = nfseOrig.PrestadorServico.Endereco.Uf;
                    nfseDest.EnderecoPrestadorServico.CodigoPaisSpecified = false;
                    // The numeric Cep goes back to text without padding, so 1234567 stays
                    // "1234567".
                    nfseDest.EnderecoPrestadorServico.Cep = nfseOrig.PrestadorServico.Endereco.Cep.ToString();
                }

            if (nfseOrig.OrgaoGerador != null)
            {
                nfseDest.OrgaoGerador = new nfsetipos.tcIdentificacaoOrgaoGerador();
                nfseDest.OrgaoGerador.CodigoMunicipio = nfseOrig.OrgaoGerador.CodigoMunicipio;
                nfseDest.OrgaoGerador.Uf = nfseOrig.OrgaoGerador.Uf;
            }

            nfseDest.DeclaracaoPrestacaoServico = new nfsetipos.tcDeclaracaoPrestacaoServico();
            nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico = new nfsetipos.tcInfDeclaracaoPrestacaoServico();
            nfsetipos.tcInfDeclaracaoPrestacaoServico declaracao = nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico;
            declaracao.Rps = new nfsetipos.tcInfRps();

            if (nfseOrig.IdentificacaoRps != null)
            {
                declaracao.Rps.IdentificacaoRps = new nfsetipos.tcIdentificacaoRps();
                declaracao.Rps.IdentificacaoRps.Numero = nfseOrig.IdentificacaoRps.Numero;
                declaracao.Rps.IdentificacaoRps.Serie = nfseOrig.IdentificacaoRps.Serie;
                declaracao.Rps.IdentificacaoRps.Tipo = nfseOrig.IdentificacaoRps.Tipo;
            }
            declaracao.Rps.DataEmissao = nfseOrig.DataEmissaoRps;
            // Status is fixed at 1 and RpsSubstituido cleared, whatever the reply held.
            declaracao.Rps.Status = 1;
            declaracao.Rps.RpsSubstituido = null;
            declaracao.Competencia = nfseOrig.Competencia;
            declaracao.Servico = new nfsetipos.tcDadosServico();
            nfse_dbseller.tcDadosServico orig_Servico = nfseOrig.Servico;
            nfsetipos.tcDadosServico dest_Servico = declaracao.Servico;
            // Only ValorServicos and IssRetido come across; every other amount's Specified flag is
            // cleared, so serializing the result leaves those amounts out.
            if (orig_Servico.Valores != null)
            {
                declaracao.Servico.Valores = new nfsetipos.tcValoresDeclaracaoServico();
                nfse_dbseller.tcValores orig_Valores = orig_Servico.Valores;
                nfsetipos.tcValoresDeclaracaoServico dest_Valores = dest_Servico.Valores;
                dest_Valores.ValorServicos = orig_Valores.ValorServicos;
                dest_Valores.ValorDeducoesSpecified = false;
                dest_Valores.ValorPisSpecified = false;
                dest_Valores.ValorCofinsSpecified = false;
                dest_Valores.ValorInssSpecified = false;
                dest_Valores.ValorIrSpecified = false;
                dest_Valores.ValorCsllSpecified = false;
                dest_Valores.OutrasRetencoesSpecified = false;
                dest_Valores.ValorIssSpecified = false;
                dest_Valores.AliquotaSpecified = false;
                dest_Valores.DescontoIncondicionadoSpecified = false;
                dest_Valores.DescontoCondicionadoSpecified = false;
                dest_Servico.IssRetido = orig_Servico.Valores.IssRetido;
            }
            dest_Servico.ResponsavelRetencaoSpecified = false;
            dest_Servico.ItemListaServico = orig_Servico.ItemListaServico;
            dest_Servico.CodigoCnaeSpecified = orig_Servico.CodigoCnaeSpecified;
            dest_Servico.CodigoCnae = orig_Servico.CodigoCnae;
            dest_Servico.CodigoTributacaoMunicipio = orig_Servico.CodigoTributacaoMunicipio;
            dest_Servico.Discriminacao = orig_Servico.Discriminacao;
            dest_Servico.CodigoMunicipio = orig_Servico.CodigoMunicipio;
            // The country code is always this constant, not read from the reply.
            dest_Servico.CodigoPais = "1058";
            // Maps DBSeller's NaturezaOperacao back to ExigibilidadeISS: 1 and 2 give 1, 3 gives
            // 3, and 4, 5 and 6 give 5, 6 and 7; any other value leaves ExigibilidadeISS unset.
            switch (nfseOrig.NaturezaOperacao)
            {
                case 1:
                case 2:
                    dest_Servico.ExigibilidadeISS = 1;
                    break;
                case 3:
                    dest_Servico.ExigibilidadeISS = 3;
                    break;
                case 4:
                    dest_Servico.ExigibilidadeISS = 5;
                    break;
                case 5:
                    dest_Servico.ExigibilidadeISS = 6;
                    break;
                case 6:
                    dest_Servico.ExigibilidadeISS = 7;
                    break;
            }
            dest_Servico.MunicipioIncidenciaSpecified = false;
            dest_Servico.NumeroProcesso = null;
            // The provider's number is always tagged as Cnpj; IdentificacaoPrestador must be
            // non-null whenever PrestadorServico is present.
            if (nfseOrig.PrestadorServico != null)
            {
                declaracao.Prestador = new nfsetipos.tcIdentificacaoPrestador();
                declaracao.Prestador.CpfCnpj = new nfsetipos.tcCpfCnpj();
                declaracao.Prestador.CpfCnpj.ItemElementName = nfsetipos.ItemChoiceType.Cnpj;
                declaracao.Prestador.CpfCnpj.Item = nfseOrig.PrestadorServico.IdentificacaoPrestador.Cnpj;
                declaracao.Prestador.InscricaoMunicipal = nfseOrig.PrestadorServico.IdentificacaoPrestador.InscricaoMunicipal;
            }
            // When TomadorServico is present, its IdentificacaoTomador and CpfCnpj must be
            // non-null; any choice other than Cnpj becomes Cpf.
            if (nfseOrig.TomadorServico != null)
            {
                declaracao.Tomador = new nfsetipos.tcDadosTomador();
                declaracao.Tomador.IdentificacaoTomador = new nfsetipos.tcIdentificacaoTomador();
                declaracao.Tomador.IdentificacaoTomador.CpfCnpj = new nfsetipos.tcCpfCnpj();
                declaracao.Tomador.IdentificacaoTomador.CpfCnpj.ItemElementName = nfseOrig.TomadorServico.IdentificacaoTomador.CpfCnpj.ItemElementName == nfse_dbseller.ItemChoiceType1.Cnpj ? nfsetipos.ItemChoiceType.Cnpj : nfsetipos.ItemChoiceType.Cpf;
                declaracao.Tomador.IdentificacaoTomador.CpfCnpj.Item = nfseOrig.TomadorServico.IdentificacaoTomador.CpfCnpj.Item;
                declaracao.Tomador.IdentificacaoTomador.InscricaoMunicipal = nfseOrig.TomadorServico.IdentificacaoTomador.InscricaoMunicipal;
                declaracao.Tomador.RazaoSocial = nfseOrig.TomadorServico.RazaoSocial;
                if (nfseOrig.TomadorServico.Endereco != null)
                {
                    declaracao.Tomador.Endereco = new nfsetipos.tcEndereco();
                    declaracao.Tomador.Endereco.Endereco = nfseOrig.TomadorServico.Endereco.Endereco;
                    declaracao.Tomador.Endereco.Numero = nfseOrig.TomadorServico.Endereco.Numero;
                    declaracao.Tomador.Endereco.Complemento = nfseOrig.TomadorServico.Endereco.Complemento;
                    declaracao.Tomador.Endereco.Bairro = nfseOrig.TomadorServico.Endereco.Bairro;
                    declaracao.Tomador.Endereco.CodigoMunicipioSpecified = nfseOrig.TomadorServico.Endereco.CodigoMunicipioSpecified;
                    declaracao.Tomador.Endereco.CodigoMunicipio = nfseOrig.TomadorServico.Endereco.CodigoMunicipio;
                    declaracao.Tomador.Endereco.Uf = nfseOrig.TomadorServico.Endereco.Uf;
                    declaracao.Tomador.Endereco.CodigoPaisSpecified = false;
                    declaracao.Tomador.Endereco.Cep = nfseOrig.TomadorServico.Endereco.Cep.ToString();
                }
                if (nfseOrig.TomadorServico.Contato != null)
                {
                    declaracao.Tomador.Contato = new nfsetipos.tcContato();
                    declaracao.Tomador.Contato.Email = nfseOrig.TomadorServico.Contato.Email;
                    declaracao.Tomador.Contato.Telefone = nfseOrig.TomadorServico.Contato.Telefone;
                }
            }

            // The intermediary's CpfCnpj is read directly, so it must be set whenever
            // IntermediarioServico is present; any choice other than Cnpj becomes Cpf.
            if (nfseOrig.IntermediarioServico != null)
            {
                declaracao.Intermediario = new nfsetipos.tcDadosIntermediario();
                declaracao.Intermediario.IdentificacaoIntermediario = new nfsetipos.tcIdentificacaoIntermediario();
                declaracao.Intermediario.IdentificacaoIntermediario.CpfCnpj = new nfsetipos.tcCpfCnpj();
                declaracao.Intermediario.IdentificacaoIntermediario.CpfCnpj.ItemElementName = nfseOrig.IntermediarioServico.CpfCnpj.ItemElementName == nfse_dbseller.ItemChoiceType1.Cnpj ? nfsetipos.ItemChoiceType.Cnpj : nfsetipos.ItemChoiceType.Cpf;
                declaracao.Intermediario.IdentificacaoIntermediario.CpfCnpj.Item = nfseOrig.IntermediarioServico.CpfCnpj.Item;
                declaracao.Intermediario.IdentificacaoIntermediario.InscricaoMunicipal = nfseOrig.IntermediarioServico.InscricaoMunicipal;
                declaracao.Intermediario.RazaoSocial = nfseOrig.IntermediarioServico.RazaoSocial;
            }

            // Construction data and the special tax regime are never carried back; Simples
            // Nacional and the cultural-incentive value are copied.
            declaracao.ConstrucaoCivil = null;
            declaracao.RegimeEspecialTributacaoSpecified = false;
            declaracao.OptanteSimplesNacional = nfseOrig.OptanteSimplesNacional;
            declaracao.IncentivoFiscal = nfseOrig.IncentivadorCultural;
        }

        /// <summary>
        /// Posts xml to url as a SOAP 1.1 body and returns the raw reply text. The payload is
        /// wrapped in CDATA inside an &lt;xml&gt; element under an element named after operacao, so
        /// xml must not contain ]]&gt;, which would end the CDATA early. A WebException from
        /// GetResponse, such as one for an HTTP error status, is not caught and reaches the caller.
        /// </summary>
        private string Transmite(string url, X509Certificate2 certificado, string operacao, string xml)
        {
                // Both settings are static on ServicePointManager, so they apply process-wide to
                // every later HttpWebRequest, not only this plugin's. Each call sets them again,
                // limiting connections to TLS 1.2 and rejecting any server certificate with policy
                // errors.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                ServicePointManager.ServerCertificateValidationCallback = delegate(Object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors sslPolicyErrors)
                {
                    return sslPolicyErrors == SslPolicyErrors.None;
                };
                string requestMessage = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"http://tempuri.org/\">" +
                "<soapenv:Header/>" +
                "<soapenv:Body>" +
                "<" + operacao + ">" +
                "<xml><![CDATA[" + xml + "]]></xml>" +
                        "</" + operacao + ">" +
                "</soapenv:Body>" +
                "</soapenv:Envelope>";
                nfsecomum.Log.WriteLine("Soap: \n" + requestMessage);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

                // The client certificate is attached only for https URLs; ToLower makes the scheme
                // test case-insensitive.
                if (url.ToLower().StartsWith("https")) request.ClientCertificates.Add(certificado);
                request.Method = "POST";
                request.ContentType = "text/xml;charset=UTF-8";

                // ContentLength is the UTF-8 byte count, not the character count, so accented
                // characters in the payload are counted correctly.
                UTF8Encoding encoding = new UTF8Encoding();
                byte[] bytes = encoding.GetBytes(requestMessage);

                request.ContentLength = bytes.Length;

                Stream os = request.GetRequestStream();
                os.Write(bytes, 0, bytes.Length);
                os.Close();

                WebResponse resp = request.GetResponse();

                // StreamReader decodes the body as UTF-8 unless it begins with a byte-order mark
                // naming another encoding.
                StreamReader sr = new StreamReader(resp.GetResponseStream());
                String pageContent = sr.ReadToEnd();
                sr.Close();
                return pageContent;
        }

        /// <summary>
        /// Turns the raw SOAP reply into the bare XML the callers parse, using only literal Replace
        /// calls, so each piece is removed only when the server's text matches exactly in spacing,
        /// quoting and attribute order. The embedded reply arrives escaped inside &lt;return&gt;.
        /// &amp;lt; and &amp;gt; are decoded before &amp;amp;, so "&amp;amp;lt;" ends up as the
        /// escaped text "&amp;lt;" rather than a tag.
        /// </summary>
        private string formataResposta(string resp)
        {
            // Entity decoding has to come before the DBSeller error renames, because tags such as
            // <CodigoErro> only appear once unescaped. The error element becomes
            // ListaMensagemRetorno/MensagemRetorno with Codigo and Mensagem children, the shape
            // the callers' error test and formataRespostaErro look for. The outer
            // ConsultarNfseRpsResposta and ConsultarLoteRpsResposta roots, the
            // <Situacao>4</Situacao> element and any empty <ListaMensagemRetorno/> are removed,
            // and the result is trimmed.
            resp = resp.
                Replace("<?xml version=\"1.0\" encoding=\"UTF-8\"?>", "").Replace("<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"", "").
                Replace("xmlns:ns1=\"http://nfe.sdolivramento.com.br/webservice/index/producao\">", "").
                Replace("xmlns:ns1=\"https://hom.nfe.sdolivramento.com.br/webservice/index/homologacao\">", "").Replace(" <SOAP-ENV:Body>", "").
                Replace("<SOAP-ENV:Body>", "").
                Replace("<ns1:ConsultarNfsePorRpsResponse>", "").
                Replace("</ns1:ConsultarNfsePorRpsResponse>", "").
                Replace("<ns1:ConsultarLoteRpsResponse>", "").
                Replace("</ns1:ConsultarLoteRpsResponse>", "").
                Replace("<ns1:RecepcionarLoteRpsResponse>", "").
                Replace("</ns1:RecepcionarLoteRpsResponse>", "").
                Replace("<return><?xml version=\"1.0\"?>", "").
                Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&").

                Replace("ii:", "").
                Replace("<ErroWebServiceResposta xmlns:ii=\"urn:DBSeller\">", "<ListaMensagemRetorno><MensagemRetorno>").
                Replace("<CodigoErro>", "<Codigo>").Replace("</CodigoErro>", "</Codigo>").
                Replace("<MensagemErro>", "<Mensagem>").Replace("</MensagemErro>", "</Mensagem>").
                Replace("</ErroWebServiceResposta>", "</MensagemRetorno></ListaMensagemRetorno>").
                Replace("<return><?xml version=\"1.0\" encoding=\"UTF-8\"?>", "").
                Replace("<ConsultarNfseRpsResposta xmlns:ii=\"urn:DBSeller\">", "").
                Replace("</ConsultarNfseRpsResposta>", "").
                Replace("<ConsultarLoteRpsResposta xmlns:ii=\"urn:DBSeller\">", "").
                Replace("</ConsultarLoteRpsResposta>", "").
                Replace("<return><?xml version=\"1.0\"?>", "").
                Replace("<Situacao>4</Situacao>", "").
                Replace("</return>", "").
                Replace("</SOAP-ENV:Body>", "").Replace("</SOAP-ENV:Envelope>", "").Replace("<ListaMensagemRetorno/>", "").
                Replace("ns1:", "").Trim();
            return resp;
        }

        /// <summary>
        /// Rebuilds the error list as one ListaMensagemRetorno holding a single MensagemRetorno.
        /// The message count comes from the children of the first ListaMensagemRetorno and the
        /// field count from the first MensagemRetorno, and every message is read with that field
        /// count. Example: two messages, each with Codigo and Mensagem, give one MensagemRetorno
        /// holding Codigo, Mensagem, Codigo, Mensagem.
        /// </summary>
        private string formataRespostaErro(XmlDocument documento)
        {
            string dados = "";
            XmlNodeList lst_mensagem = documento.GetElementsByTagName("MensagemRetorno", "*");
            XmlNodeList lst_mensagem_retorno = documento.GetElementsByTagName("ListaMensagemRetorno", "*");

            // If the first list has more children than there are MensagemRetorno elements,
            // lst_mensagem[i] is null. A message with fewer children than the first makes Item(j)
            // return null. Either way the NullReferenceException reaches the caller's catch, which
            // produces the E99 reply.
            int count_mensagens = lst_mensagem_retorno[0].ChildNodes.Count;
            int count_campos = lst_mensagem[0].ChildNodes.Count;

            for (int i = 0; i < count_mensagens; i++)
                for (int j = 0; j < count_campos; j++)
                {
                    XmlNode nd = lst_mensagem[i].ChildNodes.Item(j);
                    // Only the element name and inner text are kept. Attributes, namespaces and
                    // nested structure of each child are dropped, and the text is escaped again.
                    dados = dados + "<" + nd.Name + ">" + System.Security.SecurityElement.Escape(nd.InnerText) + "</" + nd.Name + ">";
                }
            dados = dados.TrimEnd(' ');
            dados = "<ListaMensagemRetorno><MensagemRetorno>" + dados + "</MensagemRetorno></ListaMensagemRetorno>";
            return dados;
        }
    }
}
