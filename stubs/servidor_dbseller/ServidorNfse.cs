// Stand-in for the city's NFS-e web service (the server the plug-in and proxy/DBSellerService post
// SOAP to), which can't be had here. It answers the six operations on the request it receives,
// keeping batches and notes in memory while it runs, in the reply form that the plug-in's
// formataResposta unwraps.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace servidor_dbseller
{
    public class ServidorNfse
    {
        private const string DBSELLER = "urn:DBSeller";
        private const string NAMESPACE_PADRAO = "http://nfe.sdolivramento.com.br/webservice/index/producao";

        private class Nota
        {
            public string Cnpj;
            public string Numero;
            public XmlElement CompNfse;
        }

        private class Lote
        {
            public string Cnpj;
            public string NumeroLote;
            public string Protocolo;
            public List<Nota> Notas = new List<Nota>();
        }

        private class Recusa : Exception
        {
            public string Codigo;
            public Recusa(string codigo, string mensagem) : base(mensagem) { Codigo = codigo; }
        }

        private readonly HttpListener ouvinte = new HttpListener();
        private readonly XmlDocument dados = new XmlDocument();
        private readonly Dictionary<string, Lote> lotes = new Dictionary<string, Lote>();
        private readonly Dictionary<string, Nota> notasPorRps = new Dictionary<string, Nota>();
        private readonly Dictionary<string, int> ultimoNumero = new Dictionary<string, int>();
        private readonly List<Nota> notas = new List<Nota>();
        private int ultimoProtocolo;

        public ServidorNfse(string prefixo)
        {
            ouvinte.Prefixes.Add(prefixo);
        }

        public static void Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("uso: servidor_dbseller.exe http://127.0.0.1:8089/");
                Environment.Exit(1);
            }
            new ServidorNfse(args[0]).Inicia();
            Console.WriteLine("Servidor NFS-e (stand-in) em " + args[0] + " - Ctrl+C para parar.");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Inicia()
        {
            ouvinte.Start();
            Thread atendimento = new Thread(Atende);
            atendimento.IsBackground = true;
            atendimento.Start();
        }

        public void Para()
        {
            ouvinte.Close();
        }

        // One request at a time, so the state needs no lock.
        private void Atende()
        {
            while (true)
            {
                HttpListenerContext contexto;
                try
                {
                    contexto = ouvinte.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Responde(contexto);
            }
        }

        private void Responde(HttpListenerContext contexto)
        {
            string corpo = new StreamReader(contexto.Request.InputStream, Encoding.UTF8).ReadToEnd();
            string texto;
            try
            {
                XmlDocument envelope = new XmlDocument();
                envelope.LoadXml(corpo);
                XmlElement operacao = null;
                foreach (XmlNode no in envelope.GetElementsByTagName("Body", "*")[0].ChildNodes)
                    if (no is XmlElement && operacao == null)
                        operacao = (XmlElement)no;
                XmlDocument resposta;
                try
                {
                    XmlDocument pedido = new XmlDocument();
                    pedido.LoadXml(operacao.GetElementsByTagName("xml", "*")[0].InnerText);
                    resposta = Executa(operacao.LocalName, pedido.DocumentElement);
                }
                catch (Exception ex)
                {
                    Recusa recusa = ex as Recusa ?? new Recusa("E160", "Requisição inválida: " + ex.Message);
                    resposta = new XmlDocument();
                    XmlElement erro = Novo(resposta, "ErroWebServiceResposta");
                    Novo(erro, "CodigoErro", recusa.Codigo);
                    Novo(erro, "MensagemErro", recusa.Message);
                }
                string retorno = ("<?xml version=\"1.0\"?>" + resposta.DocumentElement.OuterXml).Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
                string ns = operacao.NamespaceURI == "" ? NAMESPACE_PADRAO : operacao.NamespaceURI;
                texto = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ns1=\"" + ns + "\">" +
                    "<SOAP-ENV:Body><ns1:" + operacao.LocalName + "Response><return>" + retorno + "</return></ns1:" + operacao.LocalName + "Response></SOAP-ENV:Body></SOAP-ENV:Envelope>";
                contexto.Response.ContentType = "text/xml; charset=utf-8";
            }
            catch (Exception ex)
            {
                contexto.Response.StatusCode = 400;
                texto = "Envelope SOAP inválido: " + ex.Message;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(texto);
            contexto.Response.ContentLength64 = bytes.Length;
            contexto.Response.OutputStream.Write(bytes, 0, bytes.Length);
            contexto.Response.Close();
        }

        private XmlDocument Executa(string operacao, XmlElement pedido)
        {
            XmlDocument resposta = new XmlDocument();
            XmlElement raiz;
            switch (operacao)
            {
                case "RecepcionarLoteRps":
                    Lote lote = Recepciona(Busca(pedido, "LoteRps"));
                    raiz = Novo(resposta, "EnviarLoteRpsResposta");
                    Novo(raiz, "NumeroLote", lote.NumeroLote);
                    Novo(raiz, "DataRecebimento", Agora());
                    Novo(raiz, "Protocolo", lote.Protocolo);
                    break;
                case "ConsultarSituacaoLoteRps":
                    raiz = Novo(resposta, "ConsultarSituacaoLoteRpsResposta");
                    Novo(raiz, "NumeroLote", LoteDoProtocolo(pedido).NumeroLote);
                    Novo(raiz, "Situacao", "4");
                    break;
                case "ConsultarLoteRps":
                    raiz = Novo(resposta, "ConsultarLoteRpsResposta");
                    Novo(raiz, "Situacao", "4");
                    ListaNfse(raiz, LoteDoProtocolo(pedido).Notas);
                    break;
                case "ConsultarNfsePorRps":
                    Nota nota;
                    if (!notasPorRps.TryGetValue(ChaveRps(Texto(pedido, "Prestador/Cnpj"), Busca(pedido, "IdentificacaoRps")), out nota))
                        throw new Recusa("E92", "Não existe NFS-e para o RPS informado.");
                    raiz = Novo(resposta, "ConsultarNfseRpsResposta");
                    raiz.AppendChild(resposta.ImportNode(nota.CompNfse, true));
                    break;
                case "CancelarNfse":
                    XmlElement confirmacao = Cancela(Busca(pedido, "Pedido"));
                    raiz = Novo(resposta, "CancelarNfseResposta");
                    Novo(raiz, "Cancelamento").AppendChild(resposta.ImportNode(confirmacao, true));
                    break;
                case "ConsultarNfse":
                    string numero = Texto(pedido, "NumeroNfse");
                    List<Nota> encontradas = notas.FindAll(n => n.Cnpj == Texto(pedido, "Prestador/Cnpj") && (numero == null || n.Numero == numero));
                    if (encontradas.Count == 0)
                        throw new Recusa("E97", "Nenhuma NFS-e encontrada para o prestador informado.");
                    ListaNfse(Novo(resposta, "ConsultarNfseResposta"), encontradas);
                    break;
                default:
                    throw new Recusa("E161", "Operação " + operacao + " desconhecida.");
            }
            return resposta;
        }

        private Lote Recepciona(XmlElement loteRps)
        {
            List<XmlElement> listaRps = new List<XmlElement>();
            foreach (XmlNode rps in Busca(loteRps, "ListaRps").ChildNodes)
                if (rps is XmlElement && rps.LocalName == "Rps")
                    listaRps.Add(Busca(rps, "InfRps"));
            if (Texto(loteRps, "QuantidadeRps") != listaRps.Count.ToString())
                throw new Recusa("E69", "QuantidadeRps difere da quantidade de RPS em ListaRps (" + listaRps.Count + ").");
            List<string> chaves = new List<string>();
            foreach (XmlElement infRps in listaRps)
            {
                string chave = ChaveRps(Texto(infRps, "Prestador/Cnpj"), Busca(infRps, "IdentificacaoRps"));
                if (notasPorRps.ContainsKey(chave) || chaves.Contains(chave))
                    throw new Recusa("E10", "RPS " + Texto(infRps, "IdentificacaoRps/Numero") + " já informado.");
                chaves.Add(chave);
            }

            Lote lote = new Lote();
            lote.Cnpj = Texto(loteRps, "Cnpj");
            lote.NumeroLote = Texto(loteRps, "NumeroLote");
            for (int i = 0; i < listaRps.Count; i++)
            {
                Nota nota = Emite(listaRps[i]);
                lote.Notas.Add(nota);
                notas.Add(nota);
                notasPorRps[chaves[i]] = nota;
            }
            lote.Protocolo = (++ultimoProtocolo).ToString();
            lotes[lote.Protocolo] = lote;
            return lote;
        }

        private Nota Emite(XmlElement infRps)
        {
            Nota nota = new Nota();
            nota.Cnpj = Texto(infRps, "Prestador/Cnpj");
            int numero;
            ultimoNumero.TryGetValue(nota.Cnpj, out numero);
            ultimoNumero[nota.Cnpj] = ++numero;
            nota.Numero = numero.ToString();

            nota.CompNfse = dados.CreateElement("ii", "CompNfse", DBSELLER);
            XmlElement inf = Novo(Novo(nota.CompNfse, "Nfse"), "InfNfse");
            inf.SetAttribute("Id", "nfse" + nota.Cnpj + nota.Numero);
            Novo(inf, "Numero", nota.Numero);
            Novo(inf, "CodigoVerificacao", Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper());
            Novo(inf, "DataEmissao", Agora());
            Copia(inf, Busca(infRps, "IdentificacaoRps"));
            string dataRps = Texto(infRps, "DataEmissao").Substring(0, 10);
            Novo(inf, "DataEmissaoRps", dataRps);
            foreach (string nome in new[] { "NaturezaOperacao", "RegimeEspecialTributacao", "OptanteSimplesNacional", "IncentivadorCultural" })
                Copia(inf, Busca(infRps, nome));
            Novo(inf, "Competencia", dataRps);
            Copia(inf, Busca(infRps, "Servico"));
            Copia(Novo(inf, "PrestadorServico"), Busca(infRps, "Prestador"), "IdentificacaoPrestador");
            Copia(inf, Busca(infRps, "Tomador"), "TomadorServico");
            Copia(inf, Busca(infRps, "IntermediarioServico"));
            XmlElement orgaoGerador = Novo(inf, "OrgaoGerador");
            Novo(orgaoGerador, "CodigoMunicipio", Texto(infRps, "Servico/CodigoMunicipio"));
            Novo(orgaoGerador, "Uf", "RS");
            return nota;
        }

        private XmlElement Cancela(XmlElement pedidoCancelamento)
        {
            string numero = Texto(pedidoCancelamento, "InfPedidoCancelamento/IdentificacaoNfse/Numero");
            string cnpj = Texto(pedidoCancelamento, "InfPedidoCancelamento/IdentificacaoNfse/Cnpj");
            Nota nota = notas.Find(n => n.Cnpj == cnpj && n.Numero == numero);
            if (nota == null)
                throw new Recusa("E78", "NFS-e " + numero + " não encontrada para o prestador " + cnpj + ".");
            if (nota.CompNfse["NfseCancelamento", DBSELLER] != null)
                throw new Recusa("E79", "NFS-e " + numero + " já está cancelada.");
            XmlElement confirmacao = Novo(Novo(nota.CompNfse, "NfseCancelamento"), "Confirmacao");
            Copia(confirmacao, pedidoCancelamento);
            Novo(confirmacao, "DataHora", Agora());
            return confirmacao;
        }

        private Lote LoteDoProtocolo(XmlElement pedido)
        {
            Lote lote;
            string protocolo = Texto(pedido, "Protocolo");
            if (protocolo == null || !lotes.TryGetValue(protocolo, out lote) || lote.Cnpj != Texto(pedido, "Prestador/Cnpj"))
                throw new Recusa("E86", "Protocolo " + protocolo + " não encontrado para o prestador informado.");
            return lote;
        }

        private static void ListaNfse(XmlElement pai, List<Nota> notas)
        {
            XmlElement lista = Novo(pai, "ListaNfse");
            foreach (Nota nota in notas)
                lista.AppendChild(pai.OwnerDocument.ImportNode(nota.CompNfse, true));
        }

        private static string ChaveRps(string cnpj, XmlElement identificacaoRps)
        {
            return cnpj + "|" + Texto(identificacaoRps, "Numero") + "|" + Texto(identificacaoRps, "Serie") + "|" + Texto(identificacaoRps, "Tipo");
        }

        private static string Agora()
        {
            return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
        }

        // Follows a path of local names, whatever their namespace; null where a step is missing.
        private static XmlElement Busca(XmlNode no, string caminho)
        {
            foreach (string nome in caminho.Split('/'))
            {
                XmlNode achado = null;
                if (no != null)
                    foreach (XmlNode filho in no.ChildNodes)
                        if (achado == null && filho is XmlElement && filho.LocalName == nome)
                            achado = filho;
                no = achado;
            }
            return (XmlElement)no;
        }

        private static string Texto(XmlNode no, string caminho)
        {
            XmlElement elemento = Busca(no, caminho);
            return elemento == null ? null : elemento.InnerText.Trim();
        }

        private static XmlElement Novo(XmlNode pai, string nome, string texto = null)
        {
            XmlElement elemento = (pai as XmlDocument ?? pai.OwnerDocument).CreateElement("ii", nome, DBSELLER);
            if (texto != null)
                elemento.InnerText = texto;
            pai.AppendChild(elemento);
            return elemento;
        }

        // Copies a request element into the reply's ii: namespace, under another name if given.
        private static void Copia(XmlElement pai, XmlElement origem, string nome = null)
        {
            if (origem == null)
                return;
            XmlElement copia = Novo(pai, nome ?? origem.LocalName);
            foreach (XmlAttribute atributo in origem.Attributes)
                if (atributo.NamespaceURI == "")
                    copia.SetAttribute(atributo.LocalName, atributo.Value);
            foreach (XmlNode filho in origem.ChildNodes)
                if (filho is XmlElement)
                    Copia(copia, (XmlElement)filho);
                else if (filho is XmlText || filho is XmlCDataSection)
                    copia.AppendChild(copia.OwnerDocument.CreateTextNode(filho.Value));
        }
    }
}
