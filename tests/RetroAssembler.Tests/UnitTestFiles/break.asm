        * = $c000
        .region "setup"
start   sei
        .break
        lda #0
        .break "a == $00"
        .endregion
        .debug "start=", start
loop    jmp loop
