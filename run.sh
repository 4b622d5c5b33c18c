#!/bin/bash
# Arranca RabbitMQ y los sustitutos de SQL Server y de WhatsApp (stubs/) si no estan corriendo, y luego:
#   bash run.sh test            compila y pasa las pruebas
#   bash run.sh example [COLA]  el ejemplo (lee mensajes de la entrada estandar)
set -e
cd "$(dirname "$0")"
exec 3<&0 </dev/null  # la entrada del llamador queda para el ejemplo; los demas comandos no la leen
mkdir -p .run
if ! rabbitmqctl -q status >/dev/null 2>&1; then rabbitmq-server -detached; fi
for i in $(seq 60); do rabbitmqctl -q await_startup >/dev/null 2>&1 && break; sleep 2; done
if ! (echo > /dev/tcp/127.0.0.1/14330) 2>/dev/null; then
  dotnet build stubs/SqlServer -c Release -o .run/SqlServer -v q -nologo
  nohup dotnet .run/SqlServer/SqlServer.dll 14330 .run/datos db/schema.sql > .run/SqlServer.log 2>&1 &
  for i in $(seq 30); do (echo > /dev/tcp/127.0.0.1/14330) 2>/dev/null && break; sleep 1; done
fi
if ! (echo > /dev/tcp/127.0.0.1/14331) 2>/dev/null; then
  nohup python3 stubs/WhatsApp/pasarela.py 14331 .run/whatsapp.txt > .run/WhatsApp.log 2>&1 &
  for i in $(seq 30); do (echo > /dev/tcp/127.0.0.1/14331) 2>/dev/null && break; sleep 1; done
fi
case "$1" in
  test) dotnet test tests ;;
  example) shift; dotnet build example -o .run/example -v q -nologo >/dev/null && mono .run/example/Ejemplo.exe "$@" <&3 ;;
  *) echo "uso: bash run.sh test | example [COLA]"; exit 2 ;;
esac
