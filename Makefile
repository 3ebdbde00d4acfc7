# Builds the native stand-ins (stubs/), the program (src/, xbuild) and the tests (tests/) into bin/.
MONO_RUNTIME := $(shell readlink -f "$$(command -v mono)")
NUNIT := /usr/lib/cli/nunit.framework-2.6.3/nunit.framework.dll
NUNIT_RUNNER := /usr/lib/cli/nunit-console-runner-2.6.3/nunit-console-runner.dll
TEST_SOURCES := $(wildcard tests/*.cs)

all: stubs program tests

stubs: bin/libole32.so bin/libuser32.so bin/libKernel32.so

bin/lib%.so: stubs/%.c
	mkdir -p bin
	gcc -O2 -Wall -shared -fPIC -o $@ $<

# bin/OtherHaMute is the Mono runtime under the program's name, so that other processes see the
# program by that name (Program.Main's single-instance check).
program:
	xbuild /nologo /v:minimal src/OtherHaMute.csproj
	cp stubs/OtherHaMute.exe.config bin/
	cp "$(MONO_RUNTIME)" bin/OtherHaMute

tests: program
	mkdir -p bin/tests
	cp bin/OtherHaMute.exe bin/OtherHaMute.exe.config bin/Readme.txt $(NUNIT) $(NUNIT_RUNNER) bin/tests/
	mcs -nologo -out:bin/tests/OtherHaMute.Tests.exe -r:bin/OtherHaMute.exe $(shell pkg-config --libs nunit) \
	  -r:System.Windows.Forms -r:System.Drawing $(TEST_SOURCES)

# The tests run on their own Xvfb display, with trayer as the notification area at the top left.
test: all
	cd bin/tests && xvfb-run -a -s "-screen 0 1024x768x24" sh -c 'trayer --edge top --align left & sleep 1; \
	  MONO_IOMAP=all LD_LIBRARY_PATH=$(CURDIR)/bin OTHERHAMUTE_SESSIONS=$(CURDIR)/bin/tests/sessions.txt \
	  mono OtherHaMute.Tests.exe; status=$$?; kill $$!; exit $$status'

# Starts the program with the example sessions (a fresh copy in bin/sessions.txt), trayer as the
# notification area, and Xvfb when there is no display; ARGS=/a or ARGS=/a2 passes a switch.
run: stubs program
	cp stubs/sessions.txt bin/sessions.txt
	$(if $(DISPLAY),,xvfb-run -a -s "-screen 0 1024x768x24") sh -c 'trayer --edge top --align left & \
	  MONO_IOMAP=all LD_LIBRARY_PATH=$(CURDIR)/bin OTHERHAMUTE_SESSIONS=$(CURDIR)/bin/sessions.txt \
	  bin/OtherHaMute bin/OtherHaMute.exe $(ARGS); kill $$!'

clean:
	rm -rf bin src/obj

.PHONY: all stubs program tests test run clean
