using data.fiscal.io;
using screen.fiscal.io.SalesManager;
using Monitor.Models;
using NLog;
using screen.fiscal.io;
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using util.fiscal.io;


namespace Monitor.Services
{
    public class clsNamedPipeService : IDisposable
    {
        private const string ShutdownCommand = "SHUTDOWN";
        private const string GetUsernameCommand = "GET_USERNAME";
        private const string GetUserLaunchedViaStartup = "GET_USER_LAUNCHED_STARTUP";
        private const string MaximizeCommand = "MAXIMIZE";
        private Mutex _mutex;

        public void Dispose()
        {
            try
            {
                _mutex?.ReleaseMutex();
            }
            catch (ApplicationException)
            {
                // Not owned by this thread (a start that left, or one taken over on another thread): nothing to release.
            }
            _mutex?.Dispose();
        }

        /// <summary>
        /// Ponto de entrada principal do serviço. Lida com a verificação de múltiplas instâncias.
        /// </summary>
        /// <param name="pConnectionLockId">O identificador único para a sessão de banco de dados.</param>
        /// <returns>StartupResult.Run se sucesso, StartupResult.Exit se falha.</returns>
        public async Task<StartupResult> funcHandleStartup(string pConnectionLockId)
        {
            string varMutexName = $@"Global\{pConnectionLockId}_Mutex";
            string varPipeName = $@"Global\{pConnectionLockId}_Pipe";

            _mutex = funcCreateMutex(varMutexName, out bool varIsFirstInstance);
            // Mono's named mutexes are not shared between processes: there the first instance is the one that answers on the pipe,
            // and a later one gives its own mutex up, as it would not hold the shared one.
            if (varIsFirstInstance && !funcIsWindows() && !funcSendCommand(varPipeName, GetUsernameCommand).Equals("ERROR:COMM_FAILED"))
            {
                varIsFirstInstance = false;
                _mutex.ReleaseMutex();
            }

            if (varIsFirstInstance)
                return await funcHandleFirstInstanceAsync(varPipeName);
            else
                return await funcHandleSecondInstanceAsync(varPipeName);
        }

        private Mutex funcCreateMutex(string pMutexName, out bool pIsFirstInstance)
        {
           var varMutexSecurity = new MutexSecurity();

            var varMutexRule = new MutexAccessRule(
                new SecurityIdentifier(WellKnownSidType.WorldSid, null), 
                MutexRights.FullControl,
                 AccessControlType.Allow
            );
            varMutexSecurity.AddAccessRule(varMutexRule);

	        return new Mutex(true, pMutexName, out pIsFirstInstance, varMutexSecurity);
        }

        /// <summary>
        /// Lógica para a "Primeira Instância": aguarda o banco e inicia o servidor de comunicação.
        /// </summary>
        private async Task<StartupResult> funcHandleFirstInstanceAsync(string pPipeName)
        {
            if (await funcWaitForDatabaseReadyAsync(5))
            {
                funcStartPipeServer(pPipeName);
                return StartupResult.Run;
            }

            return funcShowDatabaseLockedError();
        }

        /// <summary>
        /// Lógica para a "Segunda Instância": cliente que decide se assume ou desiste da sessão os dados.
        /// </summary>
        private async Task<StartupResult> funcHandleSecondInstanceAsync(string pPipeName)
        {
            string varOtherUsername = funcSendCommand(
                pPipeName,
                GetUsernameCommand
            );

            string varLaunchedViaStartup = funcSendCommand(
                pPipeName,
                GetUserLaunchedViaStartup
            );

            // Tratamento de Erro de Comunicação Geral
            if (clsFunction.Contains(varOtherUsername, "ERROR:COMM_FAILED", true) || clsFunction.Contains(varLaunchedViaStartup, "ERROR:COMM_FAILED", true))
                return await funcTryCloseAndNotifyError(pPipeName);

            varOtherUsername = funcGetOtherUsername(varOtherUsername);
            bool varIsLaunchedViaStartup = funcGetOtherLaunchedViaStartup(varLaunchedViaStartup);

            bool varIsSameUser = clsFunction.IsEqual(varOtherUsername, WindowsIdentity.GetCurrent().Name);

            // Caso 1: Se essa navegação iniciou automaticamente -> Encerra
            if (Program.LaunchedViaStartup)
                return StartupResult.Exit;

            // Caso 2: Se a instância anterior foi iniciada automaticamente -> Assume a sessão, mesmo sendo outro usuário
            if (varIsLaunchedViaStartup)
                return await funcHandleTakeoverAsync(pPipeName);

            // Caso 3: Mesmo usuário tentando abrir novamente - Traz a janela existente para frente
            if (varIsSameUser)
            {
                string varMaximizeResponse = funcSendCommand(pPipeName, MaximizeCommand);
                
                if (clsFunction.Contains(varMaximizeResponse, "ERROR:COMM_FAILED", true))
                    return await funcTryCloseAndNotifyError(pPipeName);

                return StartupResult.Exit;
            }

            // Caso 4: Outros usuários estão aqui.
            return await funcGetUserDecisionAsync(varOtherUsername, pPipeName);
        }

        /// <summary>
        /// A Primeira Instância é usada por outro usuário, informa e aguarda a decisão.
        /// </summary>
        private async Task<StartupResult> funcGetUserDecisionAsync(string pOtherUserName, string pPipeName)
        {
            var varUserName = pOtherUserName.Split('\\').Last();

            using (frmSessionAskToClose varAskForm = new frmSessionAskToClose(varUserName))
            {
                switch (varAskForm.ShowDialog())
                {
                    case DialogResult.Yes:
                        return await funcHandleTakeoverAsync(pPipeName);

                    case DialogResult.No:
                        return StartupResult.Exit;

                    case DialogResult.OK:
                        return funcHandleLicenseInquiry();

                    default:
                        return StartupResult.Exit;
                }
            }
        }

        /// <summary>
        /// Tenta forçar o encerramento do outro usuário, mostrando erro se falhar; encerrado, assume como a primeira instância.
        /// </summary>
        private async Task<StartupResult> funcTryCloseAndNotifyError(string pPipeName)
        {
            StartupResult varResult = funcTryForceClose();

            if (varResult == StartupResult.Exit)
                return funcShowDatabaseLockedError();

            try
            {
                if (!_mutex.WaitOne(TimeSpan.FromSeconds(30)))
                    return funcShowMutexTimeoutError();
            }
            catch (AbandonedMutexException)
            {
            }

            return await funcHandleFirstInstanceAsync(pPipeName);
        }

        /// <summary>
        /// Encerrar o monitor do outro usuário e tomar posse da instância do banco.
        /// </summary>
        /// <param name="pPipeName">Nome do pipe compartilhado.</param>
        /// <returns>
        /// StartupResult.Run se conseguiu fechar a outra instância e assumir.
        /// StartupResult.Exit se não for possível prosseguir.
        /// </returns>
        private async Task<StartupResult> funcHandleTakeoverAsync(string pPipeName)
        {
            frmProgress varfrmProgress = null;

            try 
            {
                Thread varThread = new Thread(() =>
                {
                    varfrmProgress = new frmProgress("Comunicando com a outra instância...");
                    varfrmProgress.ShowDialog();
                    varfrmProgress.Activate();
                });

                varThread.SetApartmentState(ApartmentState.STA);
                varThread.Start();

                // Aguarda o form ser completamente Shown e Activado
                while (varfrmProgress == null || !varfrmProgress.IsHandleCreated)
                    await Task.Delay(50);

                // Envia comando SHUTDOWN com informações do usuário atual
                string varShutdownResponse = funcSendCommand(
                    pPipeName,
                    $"SHUTDOWN|{WindowsIdentity.GetCurrent().Name}"
                );

                if (clsFunction.IsEqual(varShutdownResponse, "OK", true))
                {
                    varfrmProgress.Invoke(new Action(() => 
                        varfrmProgress.funcSetMessage("Encerrando aplicação do outro usuário..."))
                    );

                    // Aguarda o mutex ser liberado com tratamento de abandono
                    bool varIsMutexReleased = false;

                    try
                    {
                        varIsMutexReleased = _mutex.WaitOne(TimeSpan.FromSeconds(30));
                    }
                    catch (AbandonedMutexException)
                    {
                        varIsMutexReleased = true;
                    }

                    if (varIsMutexReleased)
                    {
                        varfrmProgress.Invoke(new Action(() => 
                            varfrmProgress.funcSetMessage("Aguardando liberação do banco de dados..."))
                        );

                        if (await funcWaitForDatabaseReadyAsync(5))
                        {
                            funcStartPipeServer(pPipeName);
                            return StartupResult.Run;
                        }

                        varfrmProgress.Invoke(new Action(() => varfrmProgress.Close()));

                        return funcShowDatabaseLockedError();
                    }

                    varfrmProgress.Invoke(new Action(() => varfrmProgress.Close()));

                    return funcShowMutexTimeoutError();
                }
                else
                {
                    // Falha na comunicação normal, tenta SHUTDOWN INCONDICIONAL
                    return await funcHandleErrorInstance(pPipeName, varfrmProgress);
                }
            }
            catch
            {
                return StartupResult.Exit;
            }
            finally
            {
                if (varfrmProgress != null && !varfrmProgress.IsDisposed && varfrmProgress.IsHandleCreated)
                {
                    varfrmProgress.Invoke(new Action(() => varfrmProgress.Close()));
                }
            }
        }

        /// <summary>
        /// Lida com falha na comunicação inicial - mata a outra instância e tenta assumir.
        /// </summary>
        /// <param name="pPipeName">Nome do pipe compartilhado.</param>
        /// <param name="pfrmProgress">Formulário de progresso para atualização de mensagens</param>
        /// <returns>
        /// StartupResult.Run se conseguiu matar e assumir, StartupResult.Exit se falhou.
        /// </returns>
        private async Task<StartupResult> funcHandleErrorInstance(string pPipeName, frmProgress pfrmProgress)
        {
            // Falha na comunicação inicial, tenta SHUTDOWN INCONDICIONAL
            pfrmProgress.Invoke(new Action(() =>
                pfrmProgress.funcSetMessage("Forçando encerramento da outra instância..."))
            );

            if (funcTryForceClose() == StartupResult.Exit)
            {
                pfrmProgress.Invoke(new Action(() => pfrmProgress.Close()));

                return funcShowKillFailedError();
            }

            pfrmProgress.Invoke(new Action(() =>
                pfrmProgress.funcSetMessage("Aguardando liberação de recursos..."))
            );

            // Aguarda o mutex ser liberado com tratamento de abandono
            bool varIsMutexReleased = false;

            try
            {
                varIsMutexReleased = _mutex.WaitOne(TimeSpan.FromSeconds(30));
            }
            catch (AbandonedMutexException)
            {
                varIsMutexReleased = true;
            }

            if (varIsMutexReleased)
            {
                if (await funcWaitForDatabaseReadyAsync(5))
                {
                    funcStartPipeServer(pPipeName);
                    return StartupResult.Run;
                }

                pfrmProgress.Invoke(new Action(() => pfrmProgress.Close()));

                return funcShowDatabaseLockedError();
            }

            pfrmProgress.Invoke(new Action(() => pfrmProgress.Close()));

            return funcShowMutexTimeoutError();
        }

        /// <summary>
        /// Força o encerramento via linha de comando.
        /// </summary>
        /// <returns>StartupResult.Run se sucesso, StartupResult.Exit se falha</returns>
        private StartupResult funcTryForceClose()
        {
            try
            {
                clsResult varResult = clsFunction.funcKillMonitorOpenedByOtherUser();

                return varResult.HasError ? StartupResult.Exit : StartupResult.Run;
            }
            catch
            {
                return StartupResult.Exit;
            }
        }

        /// <summary>
        /// Exibe um diálogo de erro com o título, mensagem e sugestões fornecidas.
        /// </summary>
        /// <param name="pTitle">Título do diálogo</param>
        /// <param name="pMessage">Mensagem principal</param>
        /// <param name="pSuggestions">Lista de sugestões para o usuário</param>
        /// <returns>Sempre retorna StartupResult.Exit</returns>
        private StartupResult funcShowErrorDialog(string pTitle, string pMessage, List<string> pSuggestions)
        {
            // Garante que está na thread STA da UI
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                using (frmSessionWarning varfrmWarning = new frmSessionWarning(pTitle, pMessage, pSuggestions))
                {
                    varfrmWarning.ShowDialog();
                }
            }
            else
            {
                Thread varThread = new Thread(() =>
                {
                    using (frmSessionWarning varfrmWarning = new frmSessionWarning(pTitle, pMessage, pSuggestions))
                    {
                        varfrmWarning.ShowDialog();
                    }
                });
                varThread.SetApartmentState(ApartmentState.STA);
                varThread.Start();
                varThread.Join();
            }

            return StartupResult.Exit;
        }

        /// <summary>
        /// Exibe o diálogo de erro informando que o banco de dados está bloqueado.
        /// </summary>
        /// <returns>StartupResult.Exit</returns>
        private StartupResult funcShowDatabaseLockedError()
        {
            string varTitle = "Banco de Dados em Uso";

            string varMessage = 
                "Não foi possível acessar o banco de dados, pois " +
                "ele continua bloqueado por outro processo " +
                "ou instância do Zalsaria Monitor.";

            List<string> varSuggestions = new List<string>
            {
                "Abra o Gerenciador de Tarefas do Windows (Guia Detalhes).",
                "Finalize todas as tarefas do arquivo 'Monitor.exe'.",
                "Tente abrir o Zalsaria Monitor novamente.",
                "Em caso de dúvidas, entre em contato com o suporte."
            };

            return funcShowErrorDialog(varTitle, varMessage, varSuggestions);
        }

        /// <summary>
        /// Exibe o diálogo de erro informando que foi impossível encerrar a outra instância.
        /// </summary>
        /// <returns>StartupResult.Exit</returns>
        private StartupResult funcShowKillFailedError()
        {
            string varTitle = "Permissão Insuficiente";
            string varMessage = "Não foi possível encerrar a aplicação.";

            List<string> varSuggestions = new List<string>
            {
                "Contate o administrador local para encerrar a aplicação Zalsaria Monitor em uso.",
                "Em caso de dúvidas, entre em contato com o suporte."
            };

            return funcShowErrorDialog(varTitle, varMessage, varSuggestions);
        }

        /// <summary>
        /// Exibe mensagem de instrução sobre a venda da licença multiusuário.
        /// </summary>
        private StartupResult funcHandleLicenseInquiry()
        {
            string varTitle = "Acesso Simultâneo em Banco Monousuário";
            string varMessage = "O sistema detectou uma tentativa de acesso simultâneo em um banco de dados monousuário.";

            using (frmSalesPayed02 varfrmInform = new frmSalesPayed02("", varTitle, varMessage, false, ""))
            {
                varfrmInform.ShowDialog();
            }

            return StartupResult.Exit;
        }

        /// <summary>
        /// Exibe o diálogo de erro informando que ocorreu TimeOut ao tentar encerrar a sessão corrente.
        /// </summary>
        /// <returns>StartupResult.Exit</returns>
        private StartupResult funcShowMutexTimeoutError()
        {
            string varTitle = "Falha na Comunicação";
            string varMessage = "A outra instância da aplicação não encerrou no tempo esperado.";

            List<string> varSuggestions = new List<string>
            {
                "Aguarde um momento e tente novamente.",
                "Peça ao outro usuário para fechar o programa manualmente.",
                "Se o problema persistir, contate um administrador de sistema."
            };

            return funcShowErrorDialog(varTitle, varMessage, varSuggestions);
        }

        /// <summary>
        /// Inicializa e gerencia o servidor Named Pipe que recebe comandos de outras instâncias
        /// </summary>
        /// <param name="pPipeName">Nome do Pipe criado pelo Mutex.</param>
        private async Task funcStartPipeServer(string pPipeName)
        {
            await Task.Run(async () =>
            {
                while (true)
                {
                    try
                    {
                        using (var varclsNamedPipeServer = funcCreateSecurePipeServer(pPipeName))
                        {
                            varclsNamedPipeServer.WaitForConnection();

                            using (var varclsReader = new System.IO.StreamReader(varclsNamedPipeServer))
                            using (var varclsWriter = new System.IO.StreamWriter(varclsNamedPipeServer) { AutoFlush = true })
                            {
                                string[] varCommandParts = varclsReader.ReadLine().Split('|');

                                switch (varCommandParts[0])
                                {
                                    case GetUsernameCommand:
                                        funcSendMessage(varclsWriter, varclsNamedPipeServer, WindowsIdentity.GetCurrent().Name);
                                        break;

                                    case GetUserLaunchedViaStartup:
                                        funcSendMessage(varclsWriter, varclsNamedPipeServer, Program.LaunchedViaStartup.ToString());
                                        break;

                                    case ShutdownCommand:
                                        await funcShutdownCommand(varclsWriter, varclsNamedPipeServer, varCommandParts);
                                        return; // Encerra completamente o loop do pipe

                                    case MaximizeCommand:
                                        await funcMaximizeCommand(varclsWriter, varclsNamedPipeServer);
                                        break;
                                }
                            }

                            if (varclsNamedPipeServer.IsConnected)
                                varclsNamedPipeServer.Disconnect();
                        }
                    }
                    catch
                    {
                        break;
                    }
                }
            });
        }

        /// <summary>
        /// Mensagem padronizada de envio do servidor para o cliente.
        /// </summary>
        private void funcSendMessage(System.IO.StreamWriter pWriter, NamedPipeServerStream pPipeServer, string pMessage)
        {
            pWriter.WriteLine(pMessage);
            // Mono's pipes (Unix sockets) keep what was written for the reader and have no drain.
            if (funcIsWindows())
                pPipeServer.WaitForPipeDrain();
        }

        /// <summary>
        /// Traz a janela desta instância do monitor para frente.
        /// </summary>
        /// <param name="pWriter">Writer para enviar resposta.</param>
        /// <param name="pPipeServer">Servidor do Pipe.</param>
        private async Task funcMaximizeCommand(System.IO.StreamWriter pWriter, NamedPipeServerStream pPipeServer)
        {
            var varfrmMainForm = Application.OpenForms.OfType<frmMonitor>().FirstOrDefault();

            if (varfrmMainForm == null)
            {
                funcSendMessage(pWriter, pPipeServer, "ERROR:MAIN_FORM_NOT_FOUND");

                await funcForceShutdown();
                return;
            }
            
            varfrmMainForm.Invoke(new Action(() => varfrmMainForm.funcShowScreen(false)));
            funcSendMessage(pWriter, pPipeServer, "OK");
        }
        
        /// <summary>
        /// Controla o encerramento de todas as instâncias encontradas de sessões ao requerimento de um usuário
        /// </summary>
        /// <param name="pWriter">Writer para enviar resposta.</param>
        /// <param name="pPipeServer">Servidor do Pipe.</param>
        /// <param name="pCommandParts">Partes do comando SHUTDOWN (inclui CommandName User lógico do usuário).</param>
        private async Task funcShutdownCommand(System.IO.StreamWriter pWriter, NamedPipeServerStream pPipeServer, string[] pCommandParts)
        {
            var varfrmMainForm = Application.OpenForms.OfType<frmMonitor>().FirstOrDefault();

            if (varfrmMainForm == null)
            {
                funcSendMessage(pWriter, pPipeServer, "ERROR:MAIN_FORM_NOT_FOUND");

                await funcForceShutdown();
                return;
            }

            string varOtherUserName = pCommandParts.Length > 1 ? pCommandParts[1].Split('\\').Last() : "desconhecido";
            varfrmMainForm.Invoke(new Action(() => funcShowShutdownWarning(varfrmMainForm, varOtherUserName)));

            funcSendMessage(pWriter, pPipeServer, "OK");
        }

        /// <summary>
        /// Cria um Named Pipe com acesso aberto para outros processos que precisam se comunicar com ele.
        /// </summary>
        private NamedPipeServerStream funcCreateSecurePipeServer(string pPipeName)
        {
            var varPipeSecurity = new PipeSecurity();
            var varAccessRule = new PipeAccessRule(
                new SecurityIdentifier(WellKnownSidType.WorldSid, null), // Acesso para todos
                PipeAccessRights.ReadWrite,
                AccessControlType.Allow
            );
            varPipeSecurity.AddAccessRule(varAccessRule);

            // Mono's pipes (Unix sockets) take no access rules and carry bytes only; the commands
            // are lines, read the same way in either mode.
            if (!funcIsWindows())
                return new NamedPipeServerStream(pPipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);

            // Aceita apenas 1 conexão por vez
            return new NamedPipeServerStream(
                pPipeName,
                PipeDirection.InOut,
                1,
                PipeTransmissionMode.Message,
                PipeOptions.Asynchronous,
                0,
                0,
                varPipeSecurity
            );
        }

        /// <summary>
        /// Encerrar as tarefas de conexão com o Banco de Dados e fecha a aplicação à força quando ocorrer falhas ou timeout no SHUTDOWN.
        /// </summary>
        private async Task funcForceShutdown()
        {
            try
            {
                clsDbaFactory varDbaFactory = new clsDbaFactory();
                intDatabase varDatabaseClass = await varDbaFactory.funcGetClassAsync();

                varDatabaseClass?.funcClearAllPools();
            }
            catch
            {
            }

            Environment.Exit(0);
        }

        /// <summary>
        /// Exibe a janela de avido de encerramento de sessão.
        /// </summary>
        /// <param name="pfrmMainForm">Form sendo encerrado.</param>
        /// <param name="pOtherUserName">Usuário que solicitou o encerramento.</param>
        private void funcShowShutdownWarning(frmMonitor pfrmMainForm, string pOtherUserName)
        {
            if (pfrmMainForm == null)
                return;

            pfrmMainForm.funcSetIsShutdownForcedByPipe();

            using (frmSessionShutdWarn varfrmWarning = new frmSessionShutdWarn(pOtherUserName))
            {
                varfrmWarning.ShowDialog(pfrmMainForm);
            }
        }

        /// <summary>
        /// Envia um comando para a instância ativa pelo Pipe.
        /// </summary>
        private string funcSendCommand(string pPipeName, string pCommand)
        {
            for (int varTry = 0; ; varTry++)
            {
                try
                {
                    using (var varclsServerStream = new System.IO.Pipes.NamedPipeClientStream(".", pPipeName, System.IO.Pipes.PipeDirection.InOut))
                    {
                        varclsServerStream.Connect(2000); // Timeout de 2s

                        if (varclsServerStream.IsConnected)
                        {
                            // Envia o comando
                            using (var varclsWriter = new System.IO.StreamWriter(varclsServerStream, Encoding.UTF8, 1024, true))
                            {
                                varclsWriter.AutoFlush = true;
                                varclsWriter.WriteLine(pCommand);
                            }

                            // Aguarda e recebe a resposta
                            using (var varclsReader = new System.IO.StreamReader(varclsServerStream))
                            {
                                return varclsReader.ReadLine();
                            }
                        }
                    }
                }
                catch (System.IO.IOException) when (varTry < 2)
                {
                    // Mono's pipes (Unix sockets) reset a connection made while the other instance
                    // is closing its previous one, before it reads anything: tried again.
                    Thread.Sleep(100);
                    continue;
                }
                catch
                {
                    // Ignora erros de comunicação
                }
                break;
            }

            return "ERROR:COMM_FAILED";
        }

        /// <summary>
        /// Obtêm o usuário da outra instância do Monitor.
        /// </summary>
        /// <param name="pOtherUsername">User dono do MUTEX do banco de dados (Não pode ser nulo).</param>
        /// <returns>Retorna "desconhecido" se pOtherUsername é nulo ou contém algum erro.</returns>
        private string funcGetOtherUsername(string pOtherUsername)
        {
            return clsFunction.Contains(pOtherUsername, "error", true) ? "desconhecido" : pOtherUsername;
        }

        /// <summary>
        /// Obtêm se a execução da página foi através do Startup do PC.
        /// </summary>
        /// <param name="pLaunchedViaStartup">Atributo "true" = foi via Startup, "false" = execução manual.</param>
        /// <returns>True = foi via Startup, False = execução manual, foi feito por clique ou ocorreu algum erro.</returns>
        private bool funcGetOtherLaunchedViaStartup(string pLaunchedViaStartup)
        {
            return clsFunction.IsEqual(pLaunchedViaStartup, "true", true);
        }

        /// <summary>
        /// Verifica se o banco de dados está acessível.
        /// </summary>
        /// <param name="pTimeoutSecond">Tempo limite em segundos.</param>
        /// <returns>True = banco acessível, False = banco bloqueado.</returns>
        private async Task<bool> funcWaitForDatabaseReadyAsync(int pTimeoutSecond = 5)
        {
            clsDbaFactory varDbaFactory = new clsDbaFactory();

            for (int i = 0; i < pTimeoutSecond; i++)
            {
                using (intDatabase varDatabaseClass = await varDbaFactory.funcGetClassAsync())
                {
                    try
                    {
                        clsReturn varResult = await varDatabaseClass?.funcOpenAsync();

                        if (!varResult.HasError)
                        {
                            await varDatabaseClass?.funcCloseAsync();

                            (await varDbaFactory.funcGetClassAsync())?.funcClearAllPools();

                            return true;
                        }
                    }
                    catch (Exception) { }

                    await Task.Delay(1000); // Espera 1s antes de tentar novamente
                }
            }

            return false;
        }

        private static bool funcIsWindows()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT;
        }

        /// <summary>
        /// The lock id of the database in use, for funcHandleStartup: the copies of the program
        /// that work on the same database share it (the local SQLite file, or a server's engine,
        /// address, port and database name; the login is left out, so two users of one server
        /// database meet). A hash, so no path or address shows in the names.
        /// </summary>
        public static string funcGetConnectionLockId()
        {
            clsDbaFactory varDbaFactory = new clsDbaFactory();
            string varKey;
            if (varDbaFactory.funcIsLocalDba())
            {
                varKey = "SQLLITE|" + new clsFileManager().funcGetDataBaseName().ToUpperInvariant();
            }
            else
            {
                var varBuilder = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = varDbaFactory.funcGetDbaCStr() };
                Func<string[], string> varGet = pNames => pNames.Where(r => varBuilder.ContainsKey(r)).Select(r => Convert.ToString(varBuilder[r])).FirstOrDefault() ?? string.Empty;
                varKey = string.Join("|", varDbaFactory.funcGetDbaType(), varGet(new[] { "Server", "Host", "Data Source" }).ToUpperInvariant(), varGet(new[] { "Port" }), varDbaFactory.funcGetDbaDesc().ToUpperInvariant());
            }
            using (var varSha = System.Security.Cryptography.SHA256.Create())
            {
                byte[] varHash = varSha.ComputeHash(Encoding.UTF8.GetBytes(varKey));
                return "ZalsariaMonitor_" + BitConverter.ToString(varHash, 0, 16).Replace("-", "");
            }
        }
    }
}
