# Builds the program, its stand-ins and tests; `make test` runs the tests, `make run` starts the program.
BIN    = src/bin/Debug/net48
SERVER = stubs/PaymentServer/bin/Debug/net48/PaymentServer.exe
TBIN   = tests/bin/Debug/net48
XUNIT  = $(HOME)/.nuget/packages/xunit.runner.console/2.9.3/tools/net452/xunit.console.exe
PORT   ?= 8111
DEVICE ?= $(CURDIR)/$(BIN)/Device
XVFB   = $(if $(DISPLAY),,xvfb-run -a -s "-screen 0 240x320x24")
WM     = $(if $(DISPLAY),,matchbox-window-manager -use_titlebar no &)

.PHONY: build test run
build:
	dotnet build tests/MW.Tests.csproj -nologo -v q
	for d in $(BIN) $(TBIN); do gcc -shared -fPIC -o $$d/libcoredll.so stubs/libcoredll/coredll.c || exit 1; done

test: build
	cd $(TBIN) && MONO_IOMAP=all $(XVFB) mono $(XUNIT) MW.Tests.dll -parallel none -xml results.xml; r=$$?; \
	python3 -c "import xml.etree.ElementTree as E; a=E.parse('results.xml').getroot().find('assembly'); print('%s passed, %s failed, %s skipped' % (a.get('passed'), int(a.get('failed'))+int(a.get('errors')), a.get('skipped')))"; exit $$r

run: build
	mkdir -p $(DEVICE)/inbox
	MONO_IOMAP=all $(XVFB) sh -c '$(WM) mono $(SERVER) --port $(PORT) --device $(DEVICE) & s=$$!; \
	  cd $(BIN) && MW_DEVICE=$(DEVICE) http_proxy=http://127.0.0.1:$(PORT) mono MW.exe; kill $$s'
